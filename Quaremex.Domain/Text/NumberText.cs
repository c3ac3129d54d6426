using System.Globalization;
using System.Text.RegularExpressions;

namespace Quaremex.Domain.Text;

/// <summary>
/// Разбор и запись чисел; при разборе запятая считается десятичным разделителем.
/// </summary>
public static partial class NumberText
{
    /// <summary>Разбор числа; <c>false</c> для пустой или нечисловой строки.</summary>
    public static bool TryParse(string? text, out decimal value)
    {
        // Value is 0 whenever false is returned, as the out contract requires.
        value = 0;
        if (string.IsNullOrWhiteSpace(text)) return false;

        // An input that cleans down to nothing counts as non-numeric.
        var cleaned = Clean(text);
        if (cleaned.Length == 0) return false;

        // Запятая всегда десятичный разделитель.
        return decimal.TryParse(
            cleaned.Replace(',', '.'),
            NumberStyles.Float,
            CultureInfo.InvariantCulture,
            out value);
    }

    /// <summary>
    /// Null means empty or non-numeric text.
    /// </summary>
    public static decimal? ParseOrNull(string? text) => TryParse(text, out var value) ? value : null;

    /// <summary>
    /// Убирает пробелы, в том числе неразрывные, которыми отделяют разряды: «1 234,5» даёт «1234,5».
    /// </summary>
    private static string Clean(string text) => Spaces().Replace(text, string.Empty);

    /// <summary>Округление от нуля и запись с разделителями текущей культуры.</summary>
    public static string Format(decimal value, int precision)
        => Math.Round(value, precision, MidpointRounding.AwayFromZero).ToString($"N{precision}", CultureInfo.CurrentCulture);

    // \s covers the non-breaking (U+00A0) and narrow (U+202F) spaces as well.
    [GeneratedRegex(@"\s+")]
    private static partial Regex Spaces();
}
