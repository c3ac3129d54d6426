namespace Quaremex.Domain;

/// <summary>Измеряемая величина: единицы разных величин друг в друга не переводятся.</summary>
public enum UnitDimension { Count, Mass, Length, Area, Volume, Time }

/// <summary>
/// Единица измерения из классификатора «Единицы измерения».
/// Код - отображаемый в форме («шт», «кг», «м2»).
/// <see cref="FactorToBase"/> переводит значение в базовую единицу своей
/// размерности: кг, м, м2, л, ч и штуку для счётных единиц.
/// </summary>
public sealed record MeasurementUnit(
    string Code,
    string Name,
    UnitDimension Dimension,
    decimal FactorToBase,
    bool WholeOnly = false);

/// <summary>Переход между единицами, которые нельзя перевести друг в друга.</summary>
public sealed class UnitConversionException(string message) : Exception(message);

/// <summary>
/// Список единиц измерения.
/// Количества в разных единицах одной величины сводятся через <see cref="Convert"/>
/// к общей базе.
/// </summary>
public static class Units
{
    /// <summary>
    /// Codes are matched case-insensitively, so these constants are the canonical spellings that
    /// Normalise maps aliases onto.
    /// </summary>
    public const string Piece = "шт";
    public const string Hour = "ч";
    public const string Kilogram = "кг";

    /// <summary>Встроенные единицы: счётные, массы, длины, площади, объёма и времени.</summary>
    private static readonly MeasurementUnit[] Builtin =
    [
        new(Piece, "штука", UnitDimension.Count, 1, WholeOnly: true),
        new("компл", "комплект", UnitDimension.Count, 1, WholeOnly: true),
        new(Kilogram, "килограмм", UnitDimension.Mass, 1),
        new("г", "грамм", UnitDimension.Mass, 0.001m),
        new("т", "тонна", UnitDimension.Mass, 1000m),
        new("м", "метр", UnitDimension.Length, 1),
        new("мм", "миллиметр", UnitDimension.Length, 0.001m),
        new("см", "сантиметр", UnitDimension.Length, 0.01m),
        new("м2", "квадратный метр", UnitDimension.Area, 1),
        new("л", "литр", UnitDimension.Volume, 1),
        new("м3", "кубический метр", UnitDimension.Volume, 1000m),
        new(Hour, "час", UnitDimension.Time, 1),
        new("мин", "минута", UnitDimension.Time, 1m / 60m),
    ];

    /// <summary>
    /// Exposes the builtin array itself, so callers that cast it back to an array could change the
    /// list every other member reads.
    /// </summary>
    public static IReadOnlyList<MeasurementUnit> All => Builtin;
    /// <summary>
    /// Built once from Builtin in declaration order, so codes come out in the same order as All.
    /// </summary>
    public static IReadOnlyList<string> Codes { get; } = Builtin.Select(unit => unit.Code).ToArray();

    /// <summary>
    /// ToDictionary throws on a duplicate code, so adding a unit whose code differs only in case
    /// from an existing one fails at type initialisation.
    /// </summary>
    private static readonly Dictionary<string, MeasurementUnit> ByCode =
        Builtin.ToDictionary(unit => unit.Code, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Единица по коду без учёта регистра и с учётом распространённых написаний:
    /// <c>kg</c> это <c>кг</c>, <c>pcs</c>/<c>штук</c> это <c>шт</c>,
    /// <c>min</c>/<c>минут</c> это <c>мин</c>, <c>set</c> это <c>компл</c>,
    /// <c>м²</c>/<c>кв.м</c>/<c>кв м</c> это <c>м2</c>. <c>null</c>, если единица неизвестна.
    /// </summary>
    public static MeasurementUnit? Find(string? code)
        => code is null || !ByCode.TryGetValue(Normalise(code), out var unit) ? null : unit;

    /// <summary>
    /// Единица по коду; для неизвестной единицы бросает <see cref="UnitConversionException"/>
    /// с текстом, пригодным для показа пользователю.
    /// </summary>
    public static MeasurementUnit Get(string? code)
        => Find(code) ?? throw new UnitConversionException($"Неизвестная единица измерения «{code}».");

    /// <summary>Можно ли перевести одну единицу в другую: <c>м2</c> и <c>шт</c> нельзя.</summary>
    public static bool AreCompatible(string? from, string? to)
    {
        // An unknown code on either side makes the pair incompatible rather than throwing, unlike
        // Convert.
        var source = Find(from);
        var target = Find(to);
        return source is not null && target is not null && source.Dimension == target.Dimension;
    }

    /// <summary>Перевод значения из одной единицы в другую через базовую единицу величины.</summary>
    public static decimal Convert(decimal value, string? from, string? to)
    {
        // Get throws for unknown or null codes, so Convert never silently returns the value
        // unchanged.
        var source = Get(from);
        var target = Get(to);
        if (source.Dimension != target.Dimension)
        {
            throw new UnitConversionException($"«{source.Code}» и «{target.Code}» измеряют разное, пересчёт невозможен.");
        }

        // Multiplying before dividing keeps the base value exact, e.g. 2500 g to kg is 2500 *
        // 0.001 / 1 = 2.5; minutes to hours divides by a rounded 1/60, so 90 min gives about 1.5
        // h, not exactly.
        return value * source.FactorToBase / target.FactorToBase;
    }

    /// <summary>Бывает ли количество в этой единице только целым.</summary>
    public static bool IsWholeOnly(string? code) => Find(code)?.WholeOnly ?? false;

    /// <summary>Приводит написание к виду, в котором единица записана в списке.</summary>
    private static string Normalise(string code)
    {
        // Only trailing dots are removed, so "кв.м" keeps its inner dot and still matches its
        // alias below.
        var trimmed = code.Trim().TrimEnd('.');   // «л.», «шт.», «м.» бывают с точкой
        // Unmatched input falls through with its original case; the case-insensitive dictionary
        // still finds it.
        return trimmed.ToLower(System.Globalization.CultureInfo.InvariantCulture) switch
        {
            "м²" or "м^2" or "кв.м" or "кв м" => "м2",
            "м³" or "м^3" or "куб.м" or "куб м" => "м3",
            "шт" or "pc" or "pcs" or "штук" or "штука" or "штуки" => Piece,
            "set" or "компл" or "комплект" => "компл",
            "hr" or "час" or "часов" or "h" or "ч" => Hour,
            "мин" or "min" or "минут" => "мин",
            "kg" or "кг" => Kilogram,
            _ => trimmed,                                    // «л», «м» и прочие коды как есть
        };
    }
}
