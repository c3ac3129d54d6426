/*
 * Writes the sample project to CSV, Excel and PDF and reads each file back to check its shape and
 * figures. The constructor adds a rolled-up "mass" column and sets 1.5 on every item before one
 * calculation, so every export carries a custom column with known values. xUnit makes a new
 * instance, and so a new temporary folder, for each test, and Dispose removes it afterwards.
 */
using System.Globalization;
using ClosedXML.Excel;
using PdfSharp.Pdf.IO;
using Quaremex.Calculation;
using Quaremex.Domain;
using Quaremex.IO.Export;
using Xunit;

namespace Quaremex.Tests;

/// <summary>Exports the sample with a custom column added and reads the files back.</summary>
public sealed class ExportTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("quaremex-export").FullName;
    private readonly BomProject project = SampleProject.Create();
    private readonly CalculationResult result;

    public ExportTests()
    {
        // Rollup makes the column add up through the tree, and setting it on every item means each
        // row has a value to export.
        project.Columns.Add(new ColumnDefinition { Key = "mass", Name = "Масса", Precision = 3, Aggregate = Aggregation.Rollup });
        foreach (var item in project.Items)
            item.Values["mass"] = 1.5m;
        result = BomCalculator.Calculate(project);
    }

    public void Dispose() => Directory.Delete(folder, true);

    [Theory]
    [InlineData(CsvView.StructureValues)]
    [InlineData(CsvView.Summary)]
    public void Csv_holds_a_line_per_row_with_every_column(CsvView view)
    {
        var path = Path.Combine(folder, "out.csv");
        CsvExporter.Save(project, result, path, view);

        var lines = File.ReadAllLines(path).Select(line => line.Split(CsvExporter.Separator)).ToList();
        // One header line plus a line per calculated row, or per summary row in the summary view.
        Assert.Equal((view == CsvView.Summary ? result.Summary.Count : result.Rows.Count) + 1, lines.Count);
        Assert.Equal("Масса", lines[0][^1]);
        Assert.All(lines, cells => Assert.Equal(lines[0].Length, cells.Length));
        // The custom values are written in the current culture, so they must parse back with it.
        Assert.All(lines.Skip(1), cells => Assert.True(decimal.TryParse(cells[^1], CultureInfo.CurrentCulture, out _)));
    }

    [Fact]
    public void Workbook_has_five_sheets_grouped_structure_and_totals()
    {
        var path = Path.Combine(folder, "out.xlsx");
        ExcelExporter.Save(project, result, path, project.Name);

        using var workbook = new XLWorkbook(path);
        Assert.Equal(5, workbook.Worksheets.Count);

        var structure = workbook.Worksheet(1);
        Assert.Equal("Масса", structure.Row(1).LastCellUsed().GetString());
        // Each structure row's outline level matches the row's tree level, so the sheet can be
        // folded like the tree.
        for (var i = 0; i < result.Rows.Count; i++)
            Assert.Equal(result.Rows[i].Level, structure.Row(i + 2).OutlineLevel);
        Assert.Contains(result.Rows, row => row.Level > 1);
        Assert.Equal((double)result.Rows[0].Value("mass")!.Value, structure.Row(2).LastCellUsed().GetDouble());

        var summary = workbook.Worksheet(2);
        // The totals row sits below the header and the summary rows; its mass is 1.5 per place
        // because every item carries 1.5.
        var total = summary.Row(result.Summary.Count + 2);
        Assert.Equal((double)result.Summary.Sum(row => row.Amount ?? 0m), total.Cell(7).GetDouble(), 6);
        Assert.Equal(1.5 * result.Summary.Sum(row => row.Places), total.Cell(9).GetDouble(), 6);

        var costing = workbook.Worksheet(3);
        Assert.Equal((double)result.Cost.PricePerUnit, costing.LastRowUsed()!.Cell(2).GetDouble(), 6);

        // One variant is in use per group of the sample: the base bolt, the cheapest motor.
        var inUse = workbook.Worksheet(4).RowsUsed().Where(row => row.Cell(8).GetString() == "✓").ToList();
        // Substitute rows marked with ✓ are the variants in use, one per group.
        Assert.Equal(project.Groups.Count, inUse.Count);
        Assert.Contains(inUse, row => row.Cell(7).GetDouble() == 29800);

        // The item sheet holds a header plus one row per item.
        Assert.Equal(project.Items.Count + 1, workbook.Worksheet(5).RowsUsed().Count());
    }

    [Fact]
    public void Pdf_opens_with_a_page_per_section()
    {
        var path = Path.Combine(folder, "out.pdf");
        project.Name = "Насос «Тест»";
        PdfExporter.Save(project, result, path, project.Name);

        using var document = PdfReader.Open(path, PdfDocumentOpenMode.Import);
        // Three pages, and the title keeps the guillemets intact.
        Assert.Equal(3, document.PageCount);
        Assert.Equal(project.Name, document.Info.Title);
    }

    [Theory]
    [InlineData(".csv")]
    [InlineData(".xlsx")]
    [InlineData(".pdf")]
    public void Write_failures_surface_as_io_errors(string extension)
    {
        // A folder standing where the file should go cannot be written over.
        var path = Directory.CreateDirectory(Path.Combine(folder, "taken" + extension)).FullName;
        Action save = extension switch
        {
            ".csv" => () => CsvExporter.Save(project, result, path, CsvView.Summary),
            ".xlsx" => () => ExcelExporter.Save(project, result, path, "x"),
            _ => () => PdfExporter.Save(project, result, path, "x"),
        };
        var failure = Record.Exception(save);
        // Exporters may let the system's exception through, but it must be an I/O or access error,
        // not another kind.
        Assert.True(failure is IOException or UnauthorizedAccessException, failure?.ToString());
    }
}
