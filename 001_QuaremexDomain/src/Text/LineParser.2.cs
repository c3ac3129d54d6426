using System.Text.RegularExpressions;

namespace Quaremex.Domain.Text;

/// <summary>Разобранная строка: наименование, количество и единица измерения.</summary>
public sealed record ParsedLine(string Text, decimal Quantity, string? Unit);

/// <summary>
/// Разбор вставленной строки спецификации: по колонкам, если их больше одной,
/// иначе по множителю или количеству с единицей в конце строки.
/// </summary>
public static partial class LineParser
{
    /// <summary>
    /// Множитель в конце строки: «… x 10», «… × 2 шт».
    /// </summary>
    [GeneratedRegex("\\s[*xXхХ×]\\s*(\\d+(?:[.,]\\d+)?)\\s*(?:шт\\.?)?$")]
    private static partial Regex Multiplier();

    /// <summary>
    /// Количество и единица измерения в конце строки.
    /// </summary>
    [GeneratedRegex("\\s(\\d+(?:[.,]\\d+)?)\\s*([\\p{L}\\p{Nd}²³.]+)\\.?$")]
    private static partial Regex TrailingQuantity();

    /// <summary>Разделители колонок: табуляция, два и более пробела, точка с запятой.</summary>
    [GeneratedRegex(@"\t+| {2,}|\s*;\s*")]
    private static partial Regex ColumnSeparator();

    /// <summary>Разбор строки, вставленной из буфера обмена.</summary>
    public static ParsedLine Parse(string? line)
    {
        // Null and whitespace-only input both become an empty name with quantity 1 and no unit.
        var source = (line ?? string.Empty).Trim();
        if (source.Length == 0) return new ParsedLine(string.Empty, 1, null);

        // Строку таблицы с ячейками через табуляцию нельзя считать наименованием.
        var columns = SplitColumns(source);
        // Column splitting runs first, so a tabbed row is never searched for a trailing
        // multiplier.
        if (columns.Count >= 2) return FromColumns(columns);

        // The multiplier form is tried before the quantity-with-unit form, so "Bolt x 10" gives 10
        // with no unit instead of treating "x" as text.
        var multiplier = Multiplier().Match(source);
        if (multiplier.Success)
        {
            var quantity = NumberText.ParseOrNull(multiplier.Groups[1].Value) ?? 1m;
            // Trims dashes and commas left between the name and the multiplier, e.g. "Bolt M6 - x
            // 10" gives "Bolt M6".
            return new ParsedLine(source[..multiplier.Index].Trim(' ', '-', '—', ','), quantity, null);
        }

        var trailing = TrailingQuantity().Match(source);
        if (trailing.Success)
        {
            // A trailing number followed by a word that is not a known unit leaves the whole line
            // as the name, e.g. "Bearing 6204 2RS".
            var unit = Units.Find(trailing.Groups[2].Value);
            if (unit is not null)
            {
                var quantity = NumberText.ParseOrNull(trailing.Groups[1].Value) ?? 1m;
                return new ParsedLine(source[..trailing.Index].Trim(' ', '-', '—', ','), quantity, unit.Code);
            }
        }

        // Fallback keeps the full line as the name with quantity 1.
        return new ParsedLine(source, 1, null);
    }

    /// <summary>
    /// Колонки строки без пустых ячеек, с обрезанными пробелами.
    /// </summary>
    public static List<string> SplitColumns(string? text)
        => ColumnSeparator().Split(text!)
            .Select(part => part.Trim())
            .Where(part => part.Length > 0)
            .ToList();

    /// <summary>Колонки в поля строки: наименование, количество, единица измерения.</summary>
    private static ParsedLine FromColumns(List<string> columns)
    {
        // Columns beyond the third are ignored.
        var text = columns[0];
        // A non-number second column gives quantity 1 here; the two-column case below reuses that
        // column as a unit instead.
        var quantity = NumberText.ParseOrNull(columns[1]) ?? 1m;
        var unit = columns.Count >= 3 ? Units.Find(columns[2])?.Code : null;

        // Второй колонкой бывает единица измерения, а не число.
        if (columns.Count == 2 && NumberText.ParseOrNull(columns[1]) is null)
            return new ParsedLine(text, 1, Units.Find(columns[1])?.Code);

        // A third column that is not a known unit yields a null unit, not an error.
        return new ParsedLine(text, quantity, unit);
    }
}
