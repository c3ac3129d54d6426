using System.Globalization;
using System.Text;
using Quaremex.Calculation;
using Quaremex.Domain;

namespace Quaremex.IO.Export;

/// <summary>Which table a CSV file holds.</summary>
public enum CsvView
{
    /// <summary>A line per tree row with its quantities and every column of the project.</summary>
    StructureValues,

    /// <summary>The summary of materials, a line per item, for purchasing.</summary>
    Summary,
}

/// <summary>
/// Writes a table as semicolon-separated UTF-8 with a byte order mark, so a spreadsheet opens it
/// with Cyrillic intact and with decimal commas. Numbers carry no group separators.
/// </summary>
public static class CsvExporter
{
    public const char Separator = ';';

    public static void Save(BomProject project, CalculationResult result, string path, CsvView view)
    {
        var lines = view == CsvView.Summary ? SummaryLines(project, result) : StructureLines(project, result);
        File.WriteAllLines(path, lines.Select(cells => string.Join(Separator, cells.Select(Quote))), new UTF8Encoding(true));
    }

    private static IEnumerable<IEnumerable<string>> StructureLines(BomProject project, CalculationResult result)
    {
        yield return ExportModel.StructureHeaders.Concat(project.Columns.Select(ExportModel.ColumnName));
        foreach (var row in result.Rows)
            yield return new[]
            {
                row.Level.ToString(CultureInfo.CurrentCulture),
                row.Specified.Code,
                row.Specified.Name,
                ExportModel.KindName(row.Specified.Kind),
                Number(row.Usage?.Quantity),
                ExportModel.LineUnit(row),
                Number(row.TotalQuantity),
                ExportModel.UsedItem(row),
            }.Concat(project.Columns.Select(column => Number(Round(row.Value(column.Key), column.Precision))));
    }

    private static IEnumerable<IEnumerable<string>> SummaryLines(BomProject project, CalculationResult result)
    {
        var columns = ExportModel.SummaryColumns(project).ToList();
        yield return ExportModel.SummaryHeaders.Concat(columns.Select(ExportModel.ColumnName));
        foreach (var row in result.Summary)
            yield return new[]
            {
                row.Item.Code,
                row.Item.Name,
                ExportModel.KindName(row.Item.Kind),
                Number(row.Quantity),
                Units.Shown(row.Unit),
                Number(row.Price),
                Number(Round(row.Amount, 2)),
                row.Places.ToString(CultureInfo.CurrentCulture),
            }.Concat(columns.Select(column => Number(Round(ExportModel.SummaryValue(result, row.Item, column.Key), column.Precision))));
    }

    private static decimal? Round(decimal? value, int precision) =>
        value is { } number ? Math.Round(number, precision, MidpointRounding.AwayFromZero) : null;

    private static string Number(decimal? value) =>
        value?.ToString("0.##########", CultureInfo.CurrentCulture) ?? string.Empty;

    /// <summary>Quotes a field holding the separator, a quote or a line break, doubling its quotes.</summary>
    private static string Quote(string field) =>
        field.IndexOfAny([Separator, '"', '\r', '\n']) < 0 ? field : "\"" + field.Replace("\"", "\"\"") + "\"";
}
