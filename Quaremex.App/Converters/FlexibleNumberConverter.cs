using System.Globalization;

using Avalonia.Data.Converters;

namespace Quaremex.App.Converters;

/// <summary>
/// A grid cell's text and a quantity's typed number, without a complaint. An
/// unfinished or wrong entry gives no number rather than an error out of the
/// view layer.
/// </summary>
public sealed class FlexibleNumberConverter : IValueConverter
{
    public static FlexibleNumberConverter Instance { get; } = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        Translate(value, targetType, culture);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        Translate(value, targetType, culture);

    /// <summary>
    /// Both directions share this path, and the target type decides. A string target gets text and
    /// anything else gets a number. Nullable targets are unwrapped, so decimal? behaves like
    /// decimal.
    /// </summary>
    private static object? Translate(object? value, Type targetType, CultureInfo culture)
    {
        var target = Nullable.GetUnderlyingType(targetType) ?? targetType;
        return target == typeof(string) ? ToText(value, culture) : ToNumber(value, target, culture);
    }

    /// <summary>
    /// A number shows with at most four decimals, written the culture's way.
    /// </summary>
    private static string ToText(object? value, CultureInfo culture)
    {
        // 1.23456 shows as "1.2346" and 2.50 as "2.5", or "2,5" under a comma culture.
        return value switch
        {
            null => string.Empty,
            decimal amount => amount.ToString("0.####", culture),
            double amount => amount.ToString("0.####", culture),
            _ => value.ToString() ?? string.Empty,
        };
    }

    private static object? ToNumber(object? value, Type target, CultureInfo culture)
    {
        if (value is null) return null;
        // A value already of the target type is returned without parsing.
        if (value.GetType() == target) return value;

        // A value of another type, such as a boxed int going to decimal, is parsed from its
        // ToString.
        var text = value as string ?? value.ToString()!;
        if (string.IsNullOrWhiteSpace(text) ||
            !Quaremex.Domain.Text.NumberText.TryParse(text, out var number))
            return null; // an unfinished entry gives no number, and throws nothing either

        if (target == typeof(decimal)) return number;
        if (target == typeof(double)) return (double)number;
        // Half away from zero: 2.5 gives 3 and -2.5 gives -3. A number past the int range gives none.
        if (target == typeof(int))
        {
            var whole = decimal.Round(number, MidpointRounding.AwayFromZero);
            return whole is >= int.MinValue and <= int.MaxValue ? (int)whole : null;
        }
        return System.Convert.ChangeType(number, target, culture);
    }
}
