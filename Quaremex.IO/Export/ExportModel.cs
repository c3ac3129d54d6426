using System.Globalization;
using Quaremex.Calculation;
using Quaremex.Domain;
using Res = Quaremex.IO.Resources.Strings;

namespace Quaremex.IO.Export;

/// <summary>
/// What the window and every export share: the names of kinds, the way numbers are written, the
/// headers of the tables and the lines of the costing.
/// </summary>
public static class ExportModel
{
    /// <summary>The kind the way people call it, in the UI language.</summary>
    public static string KindName(ItemKind kind) => kind switch
    {
        ItemKind.Assembly => Res.KindAssembly,
        ItemKind.Part => Res.KindPart,
        ItemKind.Purchased => Res.KindPurchased,
        ItemKind.Standard => Res.KindStandard,
        ItemKind.Material => Res.KindMaterial,
        ItemKind.Work => Res.KindWork,
        _ => Res.KindOther,
    };

    /// <summary>
    /// Rounds half away from zero and trims trailing zeros: at precision 3, 1.500 gives "1.5".
    /// An absent value gives an empty string.
    /// </summary>
    public static string Format(decimal? value, int precision)
    {
        if (value is not { } amount)
            return string.Empty;
        var text = Math.Round(amount, precision, MidpointRounding.AwayFromZero)
            .ToString($"N{precision}", CultureInfo.CurrentCulture);
        return precision <= 0
            ? text
            : text.TrimEnd('0').TrimEnd(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0]);
    }

    /// <summary>An amount of money with two decimals and its currency.</summary>
    public static string Money(decimal value, string currency) =>
        Math.Round(value, 2, MidpointRounding.AwayFromZero).ToString("N2", CultureInfo.CurrentCulture) + " " + currency;

    /// <summary>The costing as label, money and whether the line is a total.</summary>
    public static IReadOnlyList<(string Label, string Value, bool IsStrong)> CostRows(CostBreakdown cost, CostingSettings costing) =>
        CostLines(cost, costing).Select(line => (line.Label, Money(line.Value, cost.Currency), line.IsStrong)).ToList();

    /// <summary>
    /// Materials, purchased, labour (hours × rate) and their sum; overhead on its base; cost,
    /// markup and the price of the batch and of one unit.
    /// </summary>
    internal static IReadOnlyList<(string Label, decimal Value, bool IsStrong)> CostLines(CostBreakdown cost, CostingSettings costing)
    {
        var culture = CultureInfo.CurrentCulture;
        var overheadBase = costing.OverheadBase == OverheadBase.DirectCost ? Res.OverheadOfDirect : Res.OverheadOfLabour;
        return
        [
            (Res.CostMaterials, cost.Materials, false),
            (Res.CostPurchased, cost.Purchased, false),
            (string.Format(culture, Res.CostLabour, Format(cost.LabourHours, 2), Money(costing.LabourRate, cost.Currency)), cost.LabourCost, false),
            (Res.CostDirect, cost.Direct, true),
            (string.Format(culture, Res.CostOverhead, Format(costing.OverheadPercent, 2), overheadBase), cost.Overhead, false),
            (Res.CostTotal, cost.Cost, true),
            (string.Format(culture, Res.CostMarkup, Format(costing.MarkupPercent, 2)), cost.Markup, false),
            (string.Format(culture, Res.CostBatchPrice, Format(cost.Batch, 3)), cost.Price, true),
            (Res.CostUnitPrice, cost.PricePerUnit, true),
        ];
    }

    /// <summary>A column's name in the UI language; built-in names are stored in their neutral wording.</summary>
    internal static string ColumnName(ColumnDefinition column) =>
        DefaultNames.Shown(column.Name, DefaultNames.OfColumn(column.Key));

    /// <summary>The fixed headers of a structure line; the project's columns follow them.</summary>
    internal static string[] StructureHeaders =>
        [Res.HeaderLevel, Res.HeaderCode, Res.HeaderName, Res.HeaderKind, Res.HeaderQuantity, Res.HeaderUnit, Res.HeaderRequired, Res.HeaderUsed];

    /// <summary>The fixed headers of a summary line; the columns shown in the summary follow them.</summary>
    internal static string[] SummaryHeaders =>
        [Res.HeaderCode, Res.HeaderName, Res.HeaderKind, Res.HeaderRequired, Res.HeaderUnit, Res.HeaderPrice, Res.HeaderAmount, Res.HeaderPlaces];

    /// <summary>Custom columns shown in the summary; price and amount already have their own.</summary>
    internal static IEnumerable<ColumnDefinition> SummaryColumns(BomProject project) =>
        project.Columns.Where(column => column.ShowInSummary && !column.IsBuiltIn);

    /// <summary>
    /// A column's total over the lines the summary counts for an item (leaves with a usage, no
    /// cycles); <c>null</c> when no line had a value.
    /// </summary>
    internal static decimal? SummaryValue(CalculationResult result, Item item, string key)
    {
        var values = result.Rows
            .Where(row => row.IsLeaf && !row.IsCycle && row.Usage is not null && row.Item.Id == item.Id)
            .Select(row => row.Value(key))
            .Where(value => value.HasValue)
            .ToList();
        return values.Count == 0 ? null : values.Sum();
    }

    /// <summary>The item used instead of the specified one, or empty.</summary>
    internal static string UsedItem(BomRow row) => row.IsSubstituted ? row.Item.Display : string.Empty;

    /// <summary>The unit of the line, or of the item at a root.</summary>
    internal static string LineUnit(BomRow row) => Units.Shown(row.Usage?.Unit ?? row.Item.Unit);
}
