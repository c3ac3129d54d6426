namespace Quaremex.Calculation;

/// <summary>Детализированная себестоимость и цена изделия.</summary>
/// <param name="Batch">Единиц в партии: цена и себестоимость считались на это количество.</param>
/// <param name="Incomplete"><c>true</c>, если в составе есть позиция без суммы, кроме покупного изделия.</param>
public sealed record CostBreakdown(
    decimal Materials,
    decimal Purchased,
    decimal LabourHours,
    decimal LabourCost,
    decimal Direct,
    decimal Overhead,
    decimal Cost,
    decimal Markup,
    decimal Price,
    decimal Batch,
    string Currency,
    bool Incomplete)
{
    /// <summary>Цена одной единицы. Если в партии одна штука - совпадает с <see cref="Price"/>.</summary>
    public decimal PricePerUnit => Batch == 0 ? Price : Price / Batch;
}
