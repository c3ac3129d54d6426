/*
 * Checks the import path from file to BOM tree. TableReader turns a CSV file or a workbook's
 * sheets into rows of strings. ColumnDetector finds the header row and maps the columns,
 * HierarchyDetector picks how nesting is encoded, and BomImporter builds the items and usages.
 * ImportFile runs those steps in that order, and Lines flattens the resulting tree into text, so
 * most tests compare plain string lists. Each test instance writes into its own temporary folder.
 */
using System.Globalization;
using ClosedXML.Excel;
using Quaremex.Domain;
using Quaremex.IO.Import;
using Xunit;

namespace Quaremex.Tests;

public sealed class ImportTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets a fresh folder, and Dispose deletes
    /// it recursively with everything written there.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("quaremex-import").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    // Code, name, depth, quantity, unit, price, mass (the custom column).
    private static readonly string[][] Parts =
    [
        ["A1", "Pump", "0", "1", "шт", "", "12"],
        ["B1", "Housing", "1", "1", "шт", "100", "5"],
        ["C1", "Bolt", "2", "4", "шт", "0,5", "0,01"],
        ["D1", "Wire", "1", "2,5", "м", "3", ""],
    ];

    /// <summary>
    /// The tree expected when nesting is found. The depth-0 row becomes the root and gives it its
    /// name. Children are indented one space per depth, and decimal commas come back as points. The
    /// wire's empty mass leaves only a trailing space.
    /// </summary>
    private static readonly string[] Tree =
    [
        "Pump",
        " B1 Housing 1 шт 100 5",
        "  C1 Bolt 4 шт 0.5 0.01",
        " D1 Wire 2.5 м 3 ",
    ];

    [Theory]
    [InlineData(HierarchyMode.LevelColumn)]
    [InlineData(HierarchyMode.OutlineNumber)]
    [InlineData(HierarchyMode.Indent)]
    [InlineData(HierarchyMode.ParentChild)]
    [InlineData(HierarchyMode.Flat)]
    public void CsvBecomesTheTreeItsHierarchyDescribes(HierarchyMode mode)
    {
        // These outline numbers and parent codes encode the same depths as the third column of
        // Parts. For example, the bolt at 1.1.2 sits under the housing at 1.1.
        string[] outline = ["1", "1.1", "1.1.2", "1.2"];
        string[] parents = ["", "A1", "B1", "A1"];
        var lines = new List<string>();
        // Indent and Flat add no structural column. Indent puts the depth into the name cell,
        // while Flat carries no nesting at all, so detection is expected to fall back to it.
        string? structural = mode switch
        {
            HierarchyMode.LevelColumn => "Level;",
            HierarchyMode.OutlineNumber => "№;",
            HierarchyMode.ParentChild => "Parent;",
            _ => "",
        };
        lines.Add(structural + "Name;Code;Qty;Unit;Price;Mass");
        for (int i = 0; i < Parts.Length; i++)
        {
            var p = Parts[i];
            string first = mode switch
            {
                HierarchyMode.LevelColumn => p[2] + ";",
                HierarchyMode.OutlineNumber => outline[i] + ";",
                HierarchyMode.ParentChild => parents[i] + ";",
                _ => "",
            };
            // Two spaces per level, so the bolt at depth 2 gets four leading spaces in its name
            // cell.
            string indent = mode == HierarchyMode.Indent ? new string(' ', 2 * int.Parse(p[2])) : "";
            // Price and mass are quoted, so the reader must drop the quotes before the decimal
            // comma is parsed.
            lines.Add($"{first}{indent}{p[1]};{p[0]};{p[3]};{p[4]};\"{p[5]}\";\"{p[6]}\"");
        }
        string path = Path.Combine(folder, "pump.csv");
        File.WriteAllLines(path, lines);

        var (plan, result) = ImportFile(path, 0);

        Assert.Equal(mode, plan.Mode);
        // Without nesting, the root is named after the file and all four parts, the pump included,
        // sit directly under it. The pump's empty price leaves two spaces before its mass.
        string[] expected = mode == HierarchyMode.Flat
            ? ["pump", " A1 Pump 1 шт  12", " B1 Housing 1 шт 100 5", " C1 Bolt 4 шт 0.5 0.01", " D1 Wire 2.5 м 3 "]
            : Tree;
        Assert.Equal(expected, Lines(result));
        // ImportFile maps the mass column as Custom, so the import adds it to the project's
        // columns.
        Assert.Contains(result.Project.Columns, column => column.Name == "Mass");
    }

    [Fact]
    public void WorkbookSheetsAreReadWithTheHeaderUnderATitleLine()
    {
        string path = Path.Combine(folder, "pump.xlsx");
        using (var workbook = new XLWorkbook())
        {
            var sheet = workbook.AddWorksheet("BOM");
            // A title occupies row 1 and the headers row 2, so header detection has to look past
            // the title.
            sheet.Cell(1, 1).Value = "Pump bill of materials";
            string[] headers = ["Level", "Code", "Name", "Qty", "Unit", "Price", "Mass"];
            for (int c = 0; c < headers.Length; c++) sheet.Cell(2, c + 1).Value = headers[c];
            // Row 3 is left blank as a spacer.
            for (int r = 0; r < Parts.Length; r++)
            {
                string[] cells = [Parts[r][2], Parts[r][0], Parts[r][1], Parts[r][3], Parts[r][4], Parts[r][5], Parts[r][6]];
                for (int c = 0; c < cells.Length; c++)
                {
                    var cell = sheet.Cell(r + 4, c + 1);
                    // Numeric strings are stored as numbers, with the decimal comma turned into a
                    // point for the invariant parse. The empty price fails to parse and stays an
                    // empty text cell.
                    if (decimal.TryParse(cells[c].Replace(',', '.'), CultureInfo.InvariantCulture, out var number)) cell.Value = number;
                    else cell.Value = cells[c];
                }
            }
            // A second sheet whose only cell starts with spaces, to show that text is read without
            // trimming.
            workbook.AddWorksheet("Notes").Cell(1, 1).Value = "  indented";
            workbook.SaveAs(path);
        }

        var sheets = TableReader.Read(path);

        Assert.Equal(["BOM", "Notes"], sheets.Select(s => s.Name));
        Assert.Equal("  indented", sheets[1].Rows[0][0]);
        // Six rows: the title, the header and four parts; the blank spacer row is not returned.
        Assert.Equal(6, sheets[0].Rows.Count);
        var (plan, result) = ImportFile(path, 0);
        // The level column is still found with the header on the second row.
        Assert.Equal(HierarchyMode.LevelColumn, plan.Mode);
        Assert.Equal(Tree, Lines(result));
    }

    [Fact]
    public void ImportingAgainUpdatesItemsByCode()
    {
        string path = Path.Combine(folder, "prices.csv");
        // These rows are flat, so each import hangs the items under a new root named after the
        // file.
        File.WriteAllLines(path, ["Code;Name;Price", "B1;Bolt;1", "N1;Nut;2"]);
        var project = new BomProject();
        Assert.Equal(HierarchyMode.Flat, ImportFile(path, 0, project).Plan.Mode);
        int items = project.Items.Count;

        File.WriteAllLines(path, ["Code;Name;Price", "B1;Bolt;1,5", "N1;Nut;2"]);
        // The same rows again into the same project, with only the bolt's price changed, written
        // with a decimal comma.
        var (_, again) = ImportFile(path, 0, project);

        Assert.Equal(1, again.ItemsCreated); // the new root only
        // Items are matched by code: both parts are updated in place, and only the second root
        // adds to the count.
        Assert.Equal(items + 1, project.Items.Count);
        Assert.Equal(1.5m, project.FindItemByCode("B1")!.Price);
    }

    [Fact]
    public void DoubtfulRowsComeBackAsNotes()
    {
        string path = Path.Combine(folder, "notes.csv");
        // Row 2 has words around its quantity, row 3 an unknown unit, and row 4 neither code nor
        // name; row 5 is clean.
        File.WriteAllLines(path, ["Code;Name;Qty;Unit", "X1;Nut;около 4 шт;шт", "X2;Washer;2;furlongs", ";;5;", "X3;Pin;3;шт"]);

        var (_, result) = ImportFile(path, 0);

        // Note rows count the header as row 1, so they match the file's line numbers.
        Assert.Equal([2, 3, 4], result.Notes.Select(note => note.Row));
        // Four items: the root plus the three named rows. The row with no code and no name gives a
        // note but no item.
        Assert.Equal(4, result.ItemsCreated);
        Assert.Contains("около 4 шт", result.Notes[0].Message);
        // The message quotes the raw text and ends with the number taken from it.
        Assert.EndsWith(" 4", result.Notes[0].Message);
        Assert.Contains("furlongs", result.Notes[1].Message);
        // The doubtful quantity is kept as 4, and the unknown unit is replaced by the same unit
        // the other rows carry.
        Assert.Equal(["notes", " X1 Nut 4 шт  ", " X2 Washer 2 шт  ", " X3 Pin 3 шт  "], Lines(result));
    }

    [Theory]
    [InlineData("", "1", "2", "3")]
    [InlineData("Mass", "12", "5", "0.01")]
    public void NumbersThatDescribeNoTreeLeaveTheRowsFlat(string header, string first, string second, string third)
    {
        // Row 0 is the header. In the first case the numbers count up by one; in the second they
        // are decimals under a mass header. Neither case is read as levels.
        IReadOnlyList<IReadOnlyList<string>> rows = [[header, "Name"], [first, "Pump"], [second, "Housing"], [third, "Bolt"]];

        Assert.Equal(HierarchyMode.Flat, HierarchyDetector.Detect(rows, 0).Mode);
    }

    [Fact]
    public void PastedTextIsReadAsTableOrAsPlainLines()
    {
        // Text with no delimiter becomes one cell per line, and the empty middle line is dropped.
        var lines = TableReader.ReadDelimited("Bolt M8 x 4\r\n\r\nWire 2,5 м\r\n", "Clipboard");
        Assert.Equal([["Bolt M8 x 4"], ["Wire 2,5 м"]], lines.Rows);
        // A single free-text cell is not recognised as any known header, so every column maps to
        // Ignore.
        Assert.All(ColumnDetector.Detect(lines.Rows[0], HierarchyPlan.Flat), m => Assert.Equal(ImportField.Ignore, m.Field));

        // Comma-separated text: the quoted field keeps its inner comma, and its doubled quotes
        // collapse to one.
        var csv = TableReader.ReadDelimited("Code,Name,Qty\nB1,\"Bolt \"\"M8\"\", zinc\",4\n", "Clipboard");
        Assert.Equal(["B1", "Bolt \"M8\", zinc", "4"], csv.Rows[1]);

        // Pasted under a chosen row, as MainWindowViewModel does.
        var project = new BomProject();
        var parent = new Item { Name = "Frame" };
        project.Items.Add(parent);
        // Tab-separated text: the semicolon inside a name stays in its cell, so tabs are taken as
        // the delimiter, not semicolons.
        var sheet = TableReader.ReadDelimited("Code\tName\tQty\nS1\tScrew\t6\nS2\tSpring; steel\t2", "Clipboard");
        int header = ColumnDetector.DetectHeaderRow(sheet.Rows);
        var plan = HierarchyDetector.Detect(sheet.Rows, header);
        // RootId places the rows under the existing Frame item instead of a new root. With no unit
        // column, the items still come out with a unit.
        var result = BomImporter.Import(new ImportRequest
        {
            Rows = sheet.Rows,
            Mappings = ColumnDetector.Detect(sheet.Rows[header], plan),
            Plan = plan,
            HeaderRow = header,
            Target = project,
            RootId = parent.Id,
        });
        Assert.Equal(["Frame", " S1 Screw 6 шт  ", " S2 Spring; steel 2 шт  "], Lines(result));
    }

    [Theory]
    [InlineData("broken.xlsx")]
    [InlineData("missing.csv")]
    public void UnreadableFileThrowsWhatTheCallerCatches(string name)
    {
        string path = Path.Combine(folder, name);
        // Only the workbook case writes a file, plain text under an .xlsx name; the CSV case reads
        // a path that does not exist.
        if (name.EndsWith(".xlsx")) File.WriteAllText(path, "not a workbook");

        var error = Record.Exception(() => TableReader.Read(path));

        // The exception's type name is passed as the failure message, so an unexpected type is
        // named in the output.
        Assert.True(error is IOException or InvalidOperationException, error?.GetType().Name);
    }

    /// <summary>The file import of MainWindowViewModel, with the custom column the wizard maps.</summary>
    private static (HierarchyPlan Plan, ImportResult Result) ImportFile(string path, int sheetIndex, BomProject? target = null)
    {
        // The steps depend on each other in this order: the header row is needed to detect the
        // hierarchy, and the resulting plan is passed to column mapping.
        var sheet = TableReader.Read(path)[sheetIndex];
        int header = ColumnDetector.DetectHeaderRow(sheet.Rows);
        var plan = HierarchyDetector.Detect(sheet.Rows, header);
        // A column headed Mass is remapped to a custom field keyed by its column index; every
        // other mapping stays as detected.
        var mappings = ColumnDetector.Detect(sheet.Rows[header], plan)
            .Select(m => m.Header == "Mass" ? m with { Field = ImportField.Custom, ColumnKey = "col" + m.Index } : m)
            .ToList();
        // RootName gives the root the file's name when no row becomes the root, as in flat
        // imports. With a null target, the tests read the project from the result.
        var result = BomImporter.Import(new ImportRequest
        {
            Rows = sheet.Rows,
            Mappings = mappings,
            Plan = plan,
            HeaderRow = header,
            RootName = Path.GetFileNameWithoutExtension(path),
            Target = target,
        });
        return (plan, result);
    }

    /// <summary>The root's name, then one line per usage: code, name, quantity, unit, price, custom values.</summary>
    private static List<string> Lines(ImportResult result)
    {
        var project = result.Project;
        var lines = new List<string> { project.FindItem(result.RootId)!.Name };
        void Walk(Guid parent, int depth)
        {
            // Children are visited in their stored Order, depth first, so each child's subtree
            // follows it directly.
            foreach (var usage in project.ChildrenOf(parent).OrderBy(u => u.Order))
            {
                var item = project.FindItem(usage.ItemId)!;
                // Custom values are comma-joined in the order the dictionary yields them. An item
                // with none ends its line with a space.
                string values = string.Join(",", item.Values.Values.Select(v => v.ToString(CultureInfo.InvariantCulture)));
                // Invariant formatting keeps decimal points whatever the current culture is, and
                // an empty price prints as nothing.
                lines.Add(FormattableString.Invariant($"{new string(' ', depth)}{item.Code} {item.Name} {usage.Quantity} {item.Unit} {item.Price} {values}"));
                Walk(item.Id, depth + 1);
            }
        }
        // Walking starts at depth 1, so top-level usages get one leading space.
        Walk(result.RootId, 1);
        return lines;
    }
}
