using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Quaremex.Domain.Text;

/// <summary>One line of a parts list a person typed or pasted.</summary>
public sealed record ParsedLine(string Text, decimal Quantity, string? Unit);

/// <summary>
/// Reads the ways a parts list is actually written: the item and its number in columns, the item once
/// with its multiplier on the end, or the item followed by its quantity and unit.
/// </summary>
public static partial class LineParser
{
    // A column is a tab stop, two or more spaces, or a semicolon. A single space does not count, since
    // an item named "Bolt M8" has to be able to keep it.
    private static readonly Regex ColumnSeparator = GeneratedColumnSeparator();

    // The multiplier may be followed by "шт", with or without its dot.
    private static readonly Regex Multiplier = GeneratedMultiplier();

    // A quantity with its own unit at the end of the line, tried only where the multiplier is not
    // present. A line may begin with a number, "8 Body", and that is a name rather than a quantity it
    // must not be taken for.
    private static readonly Regex TrailingQuantity = GeneratedTrailingQuantity();

    /// <summary>
    /// The order is the rule: columns win, then a trailing multiplier, then a trailing quantity
    /// with a unit. "Bolt M8  4  шт" splits into columns, "Bolt M8 x 4" gives quantity 4, and "Wire
    /// 2.5 м" gives 2.5 м.
    /// </summary>
    public static ParsedLine Parse(string line)
    {
        var trimmed = (line ?? string.Empty).Trim();

        if (trimmed.Length == 0)
        {
            // A blank or null line still gives a line, with empty text and quantity 1.
            return new ParsedLine(string.Empty, 1m, null);
        }

        var columns = SplitColumns(trimmed);
        if (columns.Count >= 2)
        {
            return FromColumns(columns);
        }

        var multiplied = Multiplier.Match(trimmed);
        if (multiplied.Success)
        {
            var factor = NumberText.ParseOrNull(multiplied.Groups[1].Value) ?? 1m;
            // The name ends where the multiplier's space begins, and dashes and commas left before
            // it are dropped, so "Bolt M8 - x4" keeps "Bolt M8". A "шт" after the count is
            // swallowed and the unit stays null.
            var text = trimmed[..multiplied.Index].Trim(' ', '-', '—', ',');

            return new ParsedLine(text, factor, null);
        }

        var trailing = TrailingQuantity.Match(trimmed);
        // A word the catalogue does not know is not a unit. "Body 8 pcs" reads as 8 шт, while
        // "Body 8 rev" stays whole with quantity 1.
        if (trailing.Success && Units.Find(trailing.Groups[2].Value) is { } unit)
        {
            var quantity = NumberText.ParseOrNull(trailing.Groups[1].Value) ?? 1m;
            var text = trimmed[..trailing.Index].Trim(' ', '-', '—', ',');

            return new ParsedLine(text, quantity, unit.Code);
        }

        return new ParsedLine(trimmed, 1m, null);
    }

    /// <summary>
    /// One typed row read into its columns, each trimmed, empty ones left out.
    /// </summary>
    public static List<string> SplitColumns(string text)
        => ColumnSeparator.Split(text).Select(part => part.Trim()).Where(part => part.Length > 0).ToList();

    private static ParsedLine FromColumns(List<string> columns)
    {
        var text = columns[0];
        var quantity = NumberText.ParseOrNull(columns[1]) ?? 1m;
        var unit = columns.Count >= 3 ? Units.Find(columns[2])?.Code : null;

        // A second column that is not a number may only be a unit. A name never is, and taking it for
        // one would put a name on the sheet where its quantity belonged.
        if (columns.Count == 2 && NumberText.ParseOrNull(columns[1]) is null)
        {
            return new ParsedLine(text, 1m, Units.Find(columns[1])?.Code);
        }

        return new ParsedLine(text, quantity, unit);
    }

    // The generated-regex attributes are what let the pattern compile into a method instead of being
    // interpreted on every call.
    [GeneratedRegex(@"\s[*xXхХ×]\s*(\d+(?:[.,]\d+)?)\s*(?:шт\.?)?$")]
    private static partial Regex GeneratedMultiplier();

    [GeneratedRegex(@"\s(\d+(?:[.,]\d+)?)\s*([\p{L}\p{Nd}²³.]+)\.?$")]
    private static partial Regex GeneratedTrailingQuantity();

    [GeneratedRegex(@"\t+| {2,}|\s*;\s*")]
    private static partial Regex GeneratedColumnSeparator();
}
