using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Quaremex.Domain.Text;

namespace Quaremex.App.Converters;

/// <summary>
/// Число в таблице — как значение (<see cref="decimal"/>, <see cref="double"/>, <see cref="int"/>)
/// и как текст, из которого оно разбирается. И обратно.
/// </summary>
public sealed class FlexibleNumberConverter : IValueConverter
{
    public static FlexibleNumberConverter Instance { get; } = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        Translate(value, targetType, culture);

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        Translate(value, targetType, culture);

    private static object Translate(object? value, Type targetType, CultureInfo culture)
    {
        // A nullable target is treated as its underlying type, so decimal? converts the same way
        // as decimal.
        var t = Nullable.GetUnderlyingType(targetType) ?? targetType;

        // Both directions share this logic: a string target means display, any other target means
        // parsing.
        return t == typeof(string) ? ToText(value, culture) : ToNumber(value, t, culture)!;
    }

    private static string ToText(object? value, CultureInfo culture) => value switch
    {
        null => string.Empty,
        decimal d => d.ToString("0.####", culture),
        double x => x.ToString("0.####", culture),
        _ => value.ToString() ?? string.Empty,
    };

    private static object? ToNumber(object? value, Type target, CultureInfo culture)
    {
        if (value is null) return null;

        // A value already of the target type is returned as is, without a text round trip.
        if (value.GetType() == target) return value;

        var text = value as string ?? value.ToString()!;

        // Empty input maps to null, clearing a nullable cell rather than writing zero.
        if (string.IsNullOrWhiteSpace(text)) return null;

        // Без бросков: если не число — отдаём null.
        if (!NumberText.TryParse(text, out var number)) return null;

        if (target == typeof(decimal)) return number;
        if (target == typeof(double)) return (double)number;
        // Rounds halves away from zero, so 2.5 becomes 3 and −2.5 becomes −3; values outside int
        // range overflow.
        if (target == typeof(int)) return (int)Math.Round(number, MidpointRounding.AwayFromZero);

        return System.Convert.ChangeType(number, target, culture);
    }
}
