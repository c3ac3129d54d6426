using Quaremex.Domain;

namespace Quaremex.Calculation;

/// <summary>
/// Requirement math: perParent * parentQuantity * (1 + scrap) + setup, ceiled up to
/// RoundingMultiple, then integer-ceiled when WholeUnitsOnly.
/// </summary>
public sealed record QuantityBreakdown(
    decimal PerParent,
    decimal ParentQuantity,
    decimal ScrapFraction,
    decimal SetupQuantity,
    decimal? RoundingMultiple,
    bool WholeUnitsOnly,
    decimal BeforeRounding,
    decimal Required);

public static class QuantityMath
{
    public static QuantityBreakdown Compute(
        decimal perParent, decimal parentQuantity, decimal scrapFraction, decimal setupQuantity,
        decimal? roundingMultiple, bool wholeUnitsOnly)
    {
        // Example: 2 per parent, 10 parents, 0.05 scrap, 3 setup gives 2*10*1.05+3 = 24; a
        // multiple of 5 then makes 25.
        var beforeRounding = (perParent * parentQuantity) * (1 + scrapFraction) + setupQuantity;
        var required = beforeRounding;
        // A null, zero or negative multiple skips this rounding.
        if (roundingMultiple is { } multiple && multiple > 0)
        {
            required = Math.Ceiling(required / multiple) * multiple;
        }

        // This runs after the multiple, so the result can leave it: 21 with multiple 2.5 becomes
        // 22.5, then 23.
        if (wholeUnitsOnly)
        {
            required = Math.Ceiling(required);
        }

        return new QuantityBreakdown(perParent, parentQuantity, scrapFraction, setupQuantity, roundingMultiple, wholeUnitsOnly, beforeRounding, required);
    }

    /// <summary>Per-parent amount of a usage's quantity line: applies the factor, converts it to the effective unit and routes it through <see cref="Compute(decimal, decimal, decimal, decimal, decimal?, bool)"/>.</summary>
    public static QuantityBreakdown Compute(Usage usage, decimal factor, string? effectiveUnit, decimal parentQuantity)
    {
        ArgumentNullException.ThrowIfNull(usage);
        var perParent = usage.Quantity * factor;
        // Conversion happens only when the unit names differ ignoring case and are compatible.
        if (!string.Equals(usage.Unit, effectiveUnit, StringComparison.OrdinalIgnoreCase)
            && Units.AreCompatible(usage.Unit, effectiveUnit))
        {
            perParent = Units.Convert(perParent, usage.Unit, effectiveUnit);
        }

        return Compute(perParent, parentQuantity, usage.ScrapFraction, usage.SetupQuantity, usage.RoundingMultiple, Units.IsWholeOnly(effectiveUnit));
    }
}
