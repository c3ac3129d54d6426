using Quaremex.Domain;

namespace Quaremex.Calculation;

/// <summary>
/// One line of the summary list of materials. Price — the item's own price, informational;
/// amount — the sum of the amounts of the BOM lines for this item that have one;
/// incomplete — at least one line had no amount.
/// </summary>
public sealed record SummaryRow(
    Item Item,
    string Unit,
    decimal Quantity,
    decimal? Price,
    decimal? Amount,
    int Places,
    bool Incomplete);

/// <summary>Aggregation of the expanded BOM for the summary list of materials.</summary>
public static class SummaryBuilder
{
    public static IReadOnlyList<SummaryRow> Build(IEnumerable<BomRow> roots)
    {
        ArgumentNullException.ThrowIfNull(roots);

        var accumulators = new Dictionary<Guid, Accumulator>();
        foreach (var root in roots)
        foreach (var row in root.DescendantsAndSelf())
        {
            // Only leaf rows with a usage are totalled, and cycle rows are excluded.
            if (!row.IsLeaf || row.IsCycle || row.Usage is null) continue;
            if (!accumulators.TryGetValue(row.Item.Id, out var accumulator))
            {
                // The unit comes from the item, not from the row.
                accumulator = new Accumulator(row.Item, row.Item.Unit);
                accumulators[row.Item.Id] = accumulator;
            }

            accumulator.Add(row);
        }

        // Rows are ordered by kind, then code ignoring case, then name by current culture.
        return accumulators.Values
            .Select(accumulator => accumulator.ToRow())
            .OrderBy(summary => summary.Item.Kind)
            .ThenBy(summary => summary.Item.Code, StringComparer.OrdinalIgnoreCase)
            .ThenBy(summary => summary.Item.Name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    private sealed class Accumulator(Item item, string unit)
    {
        private decimal quantity;
        private decimal amount;
        private bool anyAmount;
        private bool incomplete;
        private int places;

        public void Add(BomRow row)
        {
            quantity += row.TotalQuantity;
            // Every row counts as a place, even one without an amount.
            places++;

            var rowAmount = row.Value(ColumnDefinition.AmountKey);
            // Rows with amounts 10, none and 5 give amount 15, incomplete, 3 places. The amount
            // stays null only when no row had one.
            if (rowAmount is null)
            {
                incomplete = true;
                return;
            }
            amount += rowAmount.Value;
            anyAmount = true;
        }

        public SummaryRow ToRow() => new(
            item,
            unit,
            quantity,
            item.Price,
            anyAmount ? amount : null,
            places,
            incomplete);
    }
}
