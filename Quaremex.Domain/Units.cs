using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Quaremex.Domain;

/// <summary>Измеряемая величина: единицы разных величин друг в друга не переводятся.</summary>
public enum UnitDimension { Count, Mass, Length, Area, Volume, Time }

/// <summary>A unit that measures the same thing as others need only divide or multiply.</summary>
public sealed record MeasurementUnit(
    string Code,
    string Name,
    UnitDimension Dimension,
    decimal FactorToBase,
    bool WholeOnly = false);

/// <summary>A unit code is unknown, or two units do not measure the same thing.</summary>
public sealed class UnitConversionException : Exception
{
    public UnitConversionException(string message) : base(message)
    {
    }
}

public static class Units
{
    /// <summary>
    /// These three must equal codes in Builtin. Piece is also matched as a spelling in Normalise.
    /// </summary>
    public const string Piece = "шт";

    public const string Hour = "ч";

    public const string Kilogram = "кг";

    private static readonly MeasurementUnit[] Builtin =
    [
        new(Code: "шт", Name: "штука", Dimension: UnitDimension.Count, FactorToBase: 1, WholeOnly: true),
        new(Code: "компл", Name: "комплект", Dimension: UnitDimension.Count, FactorToBase: 1, WholeOnly: true),

        new(Code: "кг", Name: "килограмм", Dimension: UnitDimension.Mass, FactorToBase: 1m),
        new(Code: "г", Name: "грамм", Dimension: UnitDimension.Mass, FactorToBase: 0.001m),
        new(Code: "т", Name: "тонна", Dimension: UnitDimension.Mass, FactorToBase: 1000m),

        new(Code: "м", Name: "метр", Dimension: UnitDimension.Length, FactorToBase: 1m),
        new(Code: "мм", Name: "миллиметр", Dimension: UnitDimension.Length, FactorToBase: 0.001m),
        new(Code: "см", Name: "сантиметр", Dimension: UnitDimension.Length, FactorToBase: 0.01m),

        new(Code: "м2", Name: "квадратный метр", Dimension: UnitDimension.Area, FactorToBase: 1m),

        new(Code: "л", Name: "литр", Dimension: UnitDimension.Volume, FactorToBase: 1m),
        new(Code: "м3", Name: "кубический метр", Dimension: UnitDimension.Volume, FactorToBase: 1000m),

        new(Code: "ч", Name: "час", Dimension: UnitDimension.Time, FactorToBase: 60m),
        new(Code: "мин", Name: "минута", Dimension: UnitDimension.Time, FactorToBase: 1m),
    ];

    /// <summary>
    /// This must stay below Builtin, because static fields initialise in textual order and above it
    /// Builtin would still be null. ToDictionary throws on two codes that are equal ignoring case,
    /// which stops the type from loading.
    /// </summary>
    private static readonly Dictionary<string, MeasurementUnit> ByCode = Builtin.ToDictionary(
        unit => unit.Code,
        unit => unit,
        StringComparer.OrdinalIgnoreCase);

    public static IReadOnlyList<MeasurementUnit> All => Builtin;

    public static IReadOnlyList<string> Codes { get; } = Builtin.Select(unit => unit.Code).ToArray();

    /// <summary>
    /// How a unit of this code is shown. Falls back to the code itself, since a catalog may carry a
    /// unit the application does not offer.
    /// </summary>
    public static string Shown(string? code) => code is null ? string.Empty : Find(code) is { } unit && ShownCodes.TryGetValue(unit.Code, out var display) ? display() : code;

    /// <summary>
    /// Keys are catalogue codes, since Shown looks up unit.Code after normalising. Each entry is a
    /// delegate so the resource is read at call time, in whatever culture is current then.
    /// </summary>
    private static readonly Dictionary<string, Func<string>> ShownCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        ["шт"] = () => Resources.Strings.UnitPiece,
        ["компл"] = () => Resources.Strings.UnitSet,
        ["кг"] = () => Resources.Strings.UnitKilogram,
        ["г"] = () => Resources.Strings.UnitGram,
        ["т"] = () => Resources.Strings.UnitTonne,
        ["м"] = () => Resources.Strings.UnitMetre,
        ["мм"] = () => Resources.Strings.UnitMillimetre,
        ["см"] = () => Resources.Strings.UnitCentimetre,
        ["м2"] = () => Resources.Strings.UnitSquareMetre,
        ["л"] = () => Resources.Strings.UnitLitre,
        ["м3"] = () => Resources.Strings.UnitCubicMetre,
        ["ч"] = () => Resources.Strings.UnitHour,
        ["мин"] = () => Resources.Strings.UnitMinute,
    };

    /// <summary>
    /// Null or unknown input gives null rather than an exception; Get is the throwing form.
    /// </summary>
    public static MeasurementUnit? Find(string code)
        => code is not null && ByCode.TryGetValue(Normalise(code), out var unit) ? unit : null;

    public static MeasurementUnit Get(string code)
        => Find(code) ?? throw new UnitConversionException(
            string.Format(CultureInfo.CurrentCulture, Resources.Strings.UnknownUnit, code));

    /// <summary>
    /// Unknown codes make this false instead of throwing, unlike Convert.
    /// </summary>
    public static bool AreCompatible(string from, string to)
    {
        var source = Find(from);
        var destination = Find(to);

        return source is not null && destination is not null && source.Dimension == destination.Dimension;
    }

    /// <exception cref="UnitConversionException">
    /// Either code is unknown, or the two units do not measure the same thing. A metre of steel cannot
    /// be turned into hours by any amount of arithmetic, and pretending otherwise would put the wrong
    /// number on the sheet.
    /// </exception>
    public static decimal Convert(decimal value, string from, string to)
    {
        var source = Get(from);
        var destination = Get(to);

        if (source.Dimension != destination.Dimension)
        {
            throw new UnitConversionException(
                string.Format(CultureInfo.CurrentCulture, Resources.Strings.IncompatibleUnits, source.Code, destination.Code));
        }

        // This converts through the base unit. 2500 г to кг is 2500 × 0.001 / 1 = 2.5, and 1.5 м3
        // to л is 1.5 × 1000 / 1 = 1500.
        return value * source.FactorToBase / destination.FactorToBase;
    }

    /// <summary>
    /// A count of objects cannot be a fraction.
    /// </summary>
    public static bool IsWholeOnly(string code) => Find(code)?.WholeOnly ?? false;

    /// <summary>
    /// This maps the spellings accepted in input to a catalogue code. Unmatched input comes back
    /// trimmed but in its own case, for ByCode to match ignoring case.
    /// </summary>
    private static string Normalise(string code)
    {
        // An accepted spelling names the catalog's own unit, not the spelling a drawing happened to
        // write it in.
        var trimmed = code.Trim().TrimEnd('.');

        // Trailing dots go first, so "шт." and "кв.м." match while the inner dot of "кв.м" stays.
        // For example, " M². " becomes "M²", then "m²", then "м2".
        return trimmed.ToLower(CultureInfo.InvariantCulture) switch
        {
            "м²" or "m²" or "m2" or "м^2" or "m^2" or "sqm" or "кв.м" or "кв м" or "sq m" => "м2",
            "м³" or "m³" or "m3" or "м^3" or "m^3" or "cu m" or "куб.м" or "куб м" => "м3",
            "m" => "м",
            "mm" => "мм",
            "cm" => "см",
            "g" => "г",
            "t" => "т",
            "l" => "л",
            Piece or "pc" or "pcs" or "штук" or "штука" or "штуки" => "шт",
            "set" or "компл" or "комплект" => "компл",
            "hr" or "час" or "часов" or "h" or "ч" => "ч",
            "мин" or "min" or "минут" => "мин",
            "кг" or "kg" => "кг",
            _ => trimmed,
        };
    }
}
