using Quaremex.Domain;

namespace Quaremex.Calculation;

/// <summary>Пересчитывает себестоимость и цену предложения по дереву состава.</summary>
public static class CostCalculator
{
    /// <summary>
    /// Цена и себестоимость считаются на все количество корня <c>TotalQuantity</c>, то есть
    /// на заказанную партию. Тогда <see cref="CostBreakdown.PricePerUnit"/> = Цена / Батч.
    /// </summary>
    public static CostBreakdown Compute(BomProject project, IEnumerable<BomRow> roots)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(roots);

        var costing = project.Costing;
        var rows = roots.SelectMany(root => root.DescendantsAndSelf()).ToList();
        var materials = 0m;
        var purchased = 0m;
        var hours = 0m;
        var labourCost = 0m;
        var incomplete = false;

        foreach (var row in rows)
        {
            // Only this row is skipped. Its descendants are already in the flattened list and are
            // judged on their own flags.
            if (row.ExcludeFromCost || row.IsCycle)
            {
                continue;
            }

            // Заполняется у любой строки, включая подсборку: могут быть часовые
            // операции сборки на уровне узла и в листьях.
            var rowHours = HoursOf(row);
            if (rowHours > 0m)
            {
                hours += rowHours;
                labourCost += rowHours * (row.Item.LabourRate ?? costing.LabourRate);
            }

            // Only leaf rows with a usage contribute amounts. Subassemblies contribute only hours.
            if (!row.IsLeaf || row.Usage is null)
            {
                continue;
            }

            var amount = row.Value(ColumnDefinition.AmountKey);
            if (!amount.HasValue)
            {
                // Покупное изделие цены не требует: оно учитывается отдельно, целиком.
                // Иначе любой прибор с покупным трансформатором всегда считался неполным.
                if (row.Item.Kind != ItemKind.Purchased)
                {
                    incomplete = true;
                }

                continue;
            }

            // Every non-material kind is totalled as purchased.
            if (row.Item.Kind == ItemKind.Material)
            {
                materials += amount.Value;
            }
            else
            {
                purchased += amount.Value;
            }
        }

        var direct = materials + purchased + labourCost;
        // Example: labour 200, direct 1000, 15%. The labour base gives 30 and the direct base
        // gives 150.
        var overhead = (costing.OverheadBase == OverheadBase.LabourOnly ? labourCost : direct)
                     * costing.OverheadPercent / 100m;
        var cost = direct + overhead;
        // Markup applies to cost including overhead. Cost 1150 at 20% gives 230, for a price of
        // 1380.
        var markup = cost * costing.MarkupPercent / 100m;
        // The batch comes from the first root only. With no roots it is 1.
        var batch = roots.FirstOrDefault()?.TotalQuantity ?? 1m;

        return new CostBreakdown(materials, purchased, hours, labourCost, direct, overhead,
                                 cost, markup, cost + markup, batch, costing.Currency, incomplete);
    }

    private static decimal HoursOf(BomRow row)
    {
        if (row.Item.TimePerUnit is not { } time || time <= 0m)
        {
            return 0m;
        }

        var unit = row.Item.TimeUnit;
        // An incompatible unit is used as hours unconverted. Example: 0.5 h × TotalQuantity 4 = 2
        // h.
        var hours = Units.AreCompatible(unit, "ч") ? Units.Convert(time, unit, "ч") : time;
        return hours * row.TotalQuantity;
    }
}
