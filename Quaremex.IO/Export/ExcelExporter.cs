using ClosedXML.Excel;
using Quaremex.Calculation;
using Quaremex.Domain;
using Res = Quaremex.IO.Resources.Strings;

namespace Quaremex.IO.Export;

/// <summary>
/// A workbook of five sheets: the structure with its rows grouped by level, the summary, the
/// costing, the substitutes and the items. Numbers stay numbers.
/// </summary>
public static class ExcelExporter
{
    /// <summary>Excel groups rows seven levels deep at most.</summary>
    private const int MaxOutlineLevel = 7;

    public static void Save(BomProject project, CalculationResult result, string path, string title)
    {
        // The workbook is disposed when Save returns, which is only after SaveAs has written the
        // file.
        using var workbook = new XLWorkbook();
        workbook.Properties.Title = title;
        // Worksheets appear in the workbook in the order these calls add them.
        Structure(workbook.AddWorksheet(Res.SheetStructure), project, result);
        Summary(workbook.AddWorksheet(Res.SheetSummary), project, result);
        Costing(workbook.AddWorksheet(Res.SheetCosting), project, result, title);
        Substitutes(workbook.AddWorksheet(Res.SheetSubstitutes), project, result);
        Items(workbook.AddWorksheet(Res.SheetItems), project);
        workbook.SaveAs(path);
    }

    private static void Structure(IXLWorksheet sheet, BomProject project, CalculationResult result)
    {
        Header(sheet, ExportModel.StructureHeaders.Concat(project.Columns.Select(ExportModel.ColumnName)));
        // Parents stand above their children, so a group's summary row is at its top.
        sheet.Outline.SummaryVLocation = XLOutlineSummaryVLocation.Top;
        var line = 2;
        foreach (var row in result.Rows)
        {
            Put(sheet, line, new XLCellValue[]
            {
                row.Level,
                row.Specified.Code,
                row.Specified.Name,
                ExportModel.KindName(row.Specified.Kind),
                Number(row.Usage?.Quantity),
                ExportModel.LineUnit(row),
                row.TotalQuantity,
                ExportModel.UsedItem(row),
            }.Concat(project.Columns.Select(column => Number(row.Value(column.Key)))));
            // The indent goes on the name cell, so a level-3 row shows its name three steps in
            // from the left.
            sheet.Cell(line, 3).Style.Alignment.Indent = row.Level;
            // Deeper rows are capped. A level-9 row still gets outline level 7 and groups with the
            // level-7 rows.
            sheet.Row(line).OutlineLevel = Math.Min(row.Level, MaxOutlineLevel);
            line++;
        }

        // Custom columns start right after the fixed headers, so their formats are set by offset
        // from that count.
        var first = ExportModel.StructureHeaders.Length + 1;
        for (var i = 0; i < project.Columns.Count; i++)
            sheet.Column(first + i).Style.NumberFormat.Format = NumberFormat(project.Columns[i].Precision);
        sheet.Columns().AdjustToContents();
    }

    private static void Summary(IXLWorksheet sheet, BomProject project, CalculationResult result)
    {
        var columns = ExportModel.SummaryColumns(project).ToList();
        Header(sheet, ExportModel.SummaryHeaders.Concat(columns.Select(ExportModel.ColumnName)));
        var line = 2;
        foreach (var row in result.Summary)
            Put(sheet, line++, new XLCellValue[]
            {
                row.Item.Code,
                row.Item.Name,
                ExportModel.KindName(row.Item.Kind),
                row.Quantity,
                Units.Shown(row.Unit),
                Number(row.Price),
                Number(row.Amount),
                row.Places,
            }.Concat(columns.Select(column => Number(ExportModel.SummaryValue(result, row.Item, column.Key)))));

        // The total of the amounts, and of every custom column, under the lines.
        sheet.Cell(line, 1).Value = Res.Total;
        // A line with no amount counts as 0 here. Column 7 is the eighth-cell layout's amount
        // position, and custom columns start at 9 after the eight fixed cells.
        sheet.Cell(line, 7).Value = result.Summary.Sum(row => row.Amount ?? 0m);
        for (var i = 0; i < columns.Count; i++)
            sheet.Cell(line, 9 + i).Value = Number(Sum(result.Summary.Select(row => ExportModel.SummaryValue(result, row.Item, columns[i].Key))));
        sheet.Row(line).Style.Font.Bold = true;

        // Column 6 holds the price and column 7 the amount, both shown with two decimals.
        sheet.Column(6).Style.NumberFormat.Format = NumberFormat(2);
        sheet.Column(7).Style.NumberFormat.Format = NumberFormat(2);
        for (var i = 0; i < columns.Count; i++)
            sheet.Column(9 + i).Style.NumberFormat.Format = NumberFormat(columns[i].Precision);
        sheet.Columns().AdjustToContents();
    }

    private static void Costing(IXLWorksheet sheet, BomProject project, CalculationResult result, string title)
    {
        sheet.Cell(1, 1).Value = title;
        sheet.Cell(1, 1).Style.Font.Bold = true;
        var line = 2;
        foreach (var (label, value, strong) in ExportModel.CostLines(result.Cost, project.Costing))
        {
            Put(sheet, line, [label, value]);
            sheet.Row(line).Style.Font.Bold = strong;
            line++;
        }

        // Quotes are removed from the currency so it stays a valid quoted literal in the format.
        // For example, a currency of руб gives #,##0.00 "руб".
        sheet.Column(2).Style.NumberFormat.Format = NumberFormat(2) + " \"" + result.Cost.Currency.Replace("\"", "") + "\"";
        sheet.Columns().AdjustToContents();
    }

    private static void Substitutes(IXLWorksheet sheet, BomProject project, CalculationResult result)
    {
        Header(sheet, [Res.HeaderGroup, Res.HeaderBaseItem, Res.HeaderCode, Res.HeaderName, Res.HeaderFactor, Res.HeaderPriority, Res.HeaderPrice, Res.HeaderInUse]);
        var line = 2;
        foreach (var group in project.Groups)
        foreach (var member in group.Members)
        {
            // A member whose item was deleted still gets a line, with blank code, name and price.
            var item = project.FindItem(member.ItemId);
            // The variant in use is the one the calculation put in place of the group's lines.
            var inUse = result.Rows.Any(row => row.Resolution?.Group?.Id == group.Id && row.Item.Id == member.ItemId);
            Put(sheet, line++,
            [
                group.Name,
                project.FindItem(group.BaseItemId)?.Display ?? string.Empty,
                item?.Code ?? string.Empty,
                item?.Name ?? string.Empty,
                member.Factor,
                member.Priority,
                Number(item?.Price),
                inUse ? "✓" : string.Empty,
            ]);
        }

        sheet.Columns().AdjustToContents();
    }

    private static void Items(IXLWorksheet sheet, BomProject project)
    {
        // Built-in columns are left out here, because their values come from the item's own
        // properties in the fixed cells.
        var columns = project.Columns.Where(column => !column.IsBuiltIn).ToList();
        Header(sheet, new[] { Res.HeaderCode, Res.HeaderName, Res.HeaderKind, Res.HeaderUnit, Res.HeaderPrice, Res.HeaderTime, Res.HeaderTimeUnit, Res.HeaderNote }
            .Concat(columns.Select(ExportModel.ColumnName)));
        var line = 2;
        foreach (var item in project.Items)
            Put(sheet, line++, new XLCellValue[]
            {
                item.Code,
                item.Name,
                ExportModel.KindName(item.Kind),
                Units.Shown(item.Unit),
                Number(item.Price),
                Number(item.TimePerUnit),
                Units.Shown(item.TimeUnit),
                item.Note ?? string.Empty,
            }.Concat(columns.Select(column => Number(item.Values.TryGetValue(column.Key, out var value) ? value : null))));

        sheet.Columns().AdjustToContents();
    }

    private static void Header(IXLWorksheet sheet, IEnumerable<string> headers)
    {
        Put(sheet, 1, headers.Select(header => (XLCellValue)header));
        sheet.Row(1).Style.Font.Bold = true;
        sheet.SheetView.FreezeRows(1);
    }

    private static void Put(IXLWorksheet sheet, int line, IEnumerable<XLCellValue> values)
    {
        var column = 1;
        foreach (var value in values)
            sheet.Cell(line, column++).Value = value;
    }

    /// <summary>
    /// A null becomes a truly empty cell, so sums and formats in the spreadsheet do not treat it as
    /// zero.
    /// </summary>
    private static XLCellValue Number(decimal? value) => value is { } number ? number : Blank.Value;

    private static decimal? Sum(IEnumerable<decimal?> values) =>
        values.Any(value => value.HasValue) ? values.Sum() : null;

    /// <summary>
    /// A precision of 0 or below gives "#,##0", and a precision of 3 gives "#,##0.000".
    /// </summary>
    private static string NumberFormat(int precision) =>
        precision <= 0 ? "#,##0" : "#,##0." + new string('0', precision);
}
