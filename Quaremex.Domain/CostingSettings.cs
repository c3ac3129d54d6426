/*
 * Mutable costing parameters with defaults for currency symbol, labour rate, overhead percentage
 * and base, and markup percentage.
 */
namespace Quaremex.Domain;

public sealed class CostingSettings
{
    public string Currency { get; set; } = "₽";
    public decimal LabourRate { get; set; } = 850m;
    public decimal OverheadPercent { get; set; } = 18m;
    public OverheadBase OverheadBase { get; set; } = OverheadBase.LabourOnly;
    public decimal MarkupPercent { get; set; } = 25m;

    /// <summary>
    /// Copies all five properties into a new instance, so later edits to the copy leave this one
    /// unchanged.
    /// </summary>
    public CostingSettings Clone() => new()
    {
        Currency = Currency,
        LabourRate = LabourRate,
        OverheadPercent = OverheadPercent,
        OverheadBase = OverheadBase,
        MarkupPercent = MarkupPercent
    };
}
