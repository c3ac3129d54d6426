using Quaremex.Domain;

namespace Quaremex.Calculation;

/// <summary>Всё, что посчитал калькулятор: дерево, плоский список, сводка, стоимость и замечания.</summary>
public sealed class CalculationResult
{
    /// <summary>
    /// Roots holds only the top-level rows. Rows holds the same tree flattened in pre-order, so
    /// each parent comes before its descendants.
    /// </summary>
    public required IReadOnlyList<BomRow> Roots { get; init; }
    public required IReadOnlyList<BomRow> Rows { get; init; }
    public required IReadOnlyList<SummaryRow> Summary { get; init; }
    public required CostBreakdown Cost { get; init; }
    public required IReadOnlyList<Issue> Issues { get; init; }

    /// <summary>Есть ли в результате ошибки, из-за которых нельзя верить числам.</summary>
    public bool HasErrors => Issues.Any(issue => issue.Severity == IssueSeverity.Error);
}
