using System.Text.RegularExpressions;
using Quaremex.Domain.Text;

namespace Quaremex.IO.Import;

/// <summary>
/// Infers an explicit spreadsheet hierarchy from a header row and data rows. This is deliberately
/// conservative: detection is run on every imported sheet, and an honest low-confidence answer is
/// better than inventing nested structure that the engineer then has to debug.
/// </summary>
public static partial class HierarchyDetector
{
    private static readonly string[] LevelHeaders =
        ["уровень", "ур", "ур.", "level", "lvl", "вложенность", "depth"];

    private static readonly string[] OutlineHeaders =
        ["поз", "поз.", "позиция", "номер", "№", "no", "item", "код позиции"];

    private static readonly string[] ParentHeaders =
        ["родитель", "родительский", "parent", "узел", "сборка", "входит в", "parent code"];

    /// <summary>
    /// Considers explicit level columns first, then outline numbering, then parent references, then
    /// indentation. An unconvincing sample yields the flat plan rather than a wrong hierarchy.
    /// </summary>
    public static HierarchyPlan Detect(IReadOnlyList<IReadOnlyList<string>> rows, int headerRow)
    {
        ArgumentNullException.ThrowIfNull(rows);
        // A headerRow of -1 makes every row body; an out-of-range header index below leaves no
        // headers, so no column can match by name.
        var body = rows.Skip(headerRow + 1).ToList();
        if (body.Count == 0) return HierarchyPlan.Flat;
        var headers = headerRow >= 0 && headerRow < rows.Count ? rows[headerRow] : Array.Empty<string>();

        var candidates = new List<HierarchyPlan>();
        if (DetectLevelColumn(headers, body) is { } byLevel) candidates.Add(byLevel);
        if (DetectOutline(headers, body) is { } byOutline) candidates.Add(byOutline);
        if (DetectParentChild(headers, body) is { } byParent) candidates.Add(byParent);
        if (DetectIndent(body) is { } byIndent) candidates.Add(byIndent);

        // Equal confidence keeps the order the detectors ran in (level column, outline, parent,
        // indent), because OrderByDescending is a stable sort.
        return candidates.OrderByDescending(p => p.Confidence).FirstOrDefault() ?? HierarchyPlan.Flat;
    }

    /// <summary>
    /// Resolves the level of every body row. Impossible jumps are flattened into valid nesting, so a
    /// stray deep level cannot detach a large subtree from its descendants.
    /// </summary>
    public static IReadOnlyList<int> Levels(IReadOnlyList<IReadOnlyList<string>> body, HierarchyPlan plan)
    {
        ArgumentNullException.ThrowIfNull(body);
        ArgumentNullException.ThrowIfNull(plan);
        return plan.Mode switch
        {
            HierarchyMode.LevelColumn =>
                Normalise(body.Select(row => NumberText.ParseOrNull(Cell(row,plan.Column)) is { } n
                    ? (int)n : 0).ToList()),
            HierarchyMode.OutlineNumber =>
                Normalise(body.Select(row => OutlineDepth(Cell(row, plan.Column))).ToList()),
            HierarchyMode.Indent => Normalise(IndentLevels(body, plan.Column)),
            HierarchyMode.ParentChild => ParentChildLevels(body, plan),
            _ => body.Select(_ => 0).ToList()
        };
    }

    private static HierarchyPlan? DetectLevelColumn(IReadOnlyList<string> headers,
        List<IReadOnlyList<string>> body)
    {
        for (int column = 0; column < Width(body); column++)
        {
            bool named = Matches(headers, column, LevelHeaders);
            var values = body.Select(row => NumberText.ParseOrNull(Cell(row, column))).ToList();
            // A single blank or non-numeric cell disqualifies the column.
            if (values.Any(value => value is null) || values.Count == 0) continue;
            var numbers = values.Select(value => value!.Value).ToList();
            // Whole numbers only: heights, weights and masses also parse as numbers, and a rising
            // thickness column must not be mistaken for a nesting depth.
            if (numbers.Any(number => number != Math.Floor(number) || number < 0 || number > 32)) continue;
            var ints = numbers.Select(number => (int)number).ToList();
            // A named column is accepted without the tree-shape check below.
            if (named) return new HierarchyPlan(HierarchyMode.LevelColumn, column, -1, DetectionConfidence.High);
            // Unnamed numeric column: accept only a genuine tree shape under a blank header, not an
            // arithmetic series such as running row numbers, nor another field's numbers.
            var steps = ints.Zip(ints.Skip(1), (previous, next) => next - previous).ToList();
            if (steps.All(step => step <= 1) && steps.Any(step => step <= 0)
                && string.IsNullOrWhiteSpace(Cell(headers, column))
                && ints.Distinct().Count() > 1 && ints.Min() <= 1)
                return new HierarchyPlan(HierarchyMode.LevelColumn, column, -1, DetectionConfidence.Medium);
        }
        return null;
    }

    private static HierarchyPlan? DetectOutline(IReadOnlyList<string> headers,
        List<IReadOnlyList<string>> body)
    {
        for (int column = 0; column < Width(body); column++)
        {
            var cells = body.Select(row => Cell(row, column).Trim()).Where(cell => cell.Length > 0).ToList();
            // At least half of the rows must carry dotted numbering, with not a single exception.
            if (cells.Count < body.Count / 2 || cells.Count == 0) continue;
            if (!cells.All(cell => Outline().IsMatch(cell))) continue;
            // Without a dot, a plain running number column 1, 2, 3 would pass the regex.
            if (!cells.Any(cell => cell.Contains('.', StringComparison.Ordinal))) continue;
            // Each dotted number hangs under the number before its last dot, which a decimal such
            // as 0.5 or 12.75 beside whole numbers does not.
            var numbers = cells.Select(cell => cell.TrimEnd('.')).ToHashSet();
            if (!numbers.Where(number => number.Contains('.')).All(number => numbers.Contains(number[..number.LastIndexOf('.')]))) continue;
            var confidence = Matches(headers, column, OutlineHeaders)
                ? DetectionConfidence.High : DetectionConfidence.Medium;
            return new HierarchyPlan(HierarchyMode.OutlineNumber, column, -1, confidence);
        }
        return null;
    }

    private static HierarchyPlan? DetectParentChild(IReadOnlyList<string> headers,
        List<IReadOnlyList<string>> body)
    {
        int width = Width(body);
        // Prefer headed pairs, so a positional/parent column pair is recognised even with odd codes.
        for (int parent = 0; parent < width; parent++)
        {
            if (!Matches(headers, parent, ParentHeaders)) continue;
            var parentCodes = body.Select(row => Cell(row, parent).Trim()).ToHashSet(StringComparer.OrdinalIgnoreCase);
            for (int child = 0; child < width; child++)
            {
                if (child == parent) continue;
                // Match only non-blank references: otherwise a column of empty parent cells would
                // trivially "agree" with a parent column that has no real parents at all.
                var childCodes = body.Select(row => Cell(row, child).Trim())
                    .Where(cell => cell.Length > 0).ToList();
                if (childCodes.Count == 0) continue;
                // One matching reference is enough. The first headed parent column paired with the
                // leftmost agreeing column wins.
                int agreeing = childCodes.Count(parentCodes.Contains);
                if (agreeing == 0) continue;
                return new HierarchyPlan(HierarchyMode.ParentChild, child, parent,
                    DetectionConfidence.High);
            }
        }
        return null;
    }

    private static HierarchyPlan? DetectIndent(List<IReadOnlyList<string>> body)
    {
        var indents = body.Select(row => Indent(Cell(row, 0))).ToList();
        // A uniform margin carries no structure; only a genuine range does.
        if (indents.All(indent => indent == 0) || indents.Count == 0) return null;
        int step = indents.Where(indent => indent > 0).DefaultIfEmpty(0).Min();
        if (step == 0) return null;
        // Indents 0,2,4 give step 2 and Medium confidence. Indents 0,2,3 give Low.
        bool even = indents.All(indent => indent % step == 0);
        return new HierarchyPlan(HierarchyMode.Indent, 0, -1,
            even ? DetectionConfidence.Medium : DetectionConfidence.Low);
    }

    private static List<int> IndentLevels(IReadOnlyList<IReadOnlyList<string>> body, int column)
    {
        var indents = body.Select(row => Indent(Cell(row, column))).ToList();
        // The default of 1 avoids dividing by zero when no row is indented. With indents 0,4,5 the
        // step is 4 and the levels are 0,1,1.
        int step = indents.Where(indent => indent > 0).DefaultIfEmpty(1).Min();
        step = step == 0 ? 1 : step;
        return indents.Select(indent => indent / step).ToList();
    }

    private static List<int> ParentChildLevels(IReadOnlyList<IReadOnlyList<string>> body, HierarchyPlan plan)
    {
        var parentOf = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var row in body)
        {
            string code = Cell(row, plan.Column).Trim();
            string parent = Cell(row, plan.ParentColumn).Trim();
            // The first row carrying a code fixes its parent; later duplicates are ignored.
            if (code.Length > 0 && parent.Length > 0 && !parentOf.ContainsKey(code))
                parentOf[code] = parent;
        }
        return body.Select(row =>
        {
            string code = Cell(row, plan.Column).Trim();
            int depth = 0;
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // The seen set ends the walk on cyclic references, so A→B→A still yields a finite
            // depth instead of looping.
            while (code.Length > 0 && seen.Add(code) && parentOf.TryGetValue(code, out var parent))
            {
                depth++;
                code = parent;
            }
            // Depth counts hops to a code with no parent entry. If C's parent is B and B's parent
            // is A, C gets 2. This mode is not normalised.
            return depth;
        }).ToList();
    }

    /// <summary>
    /// Rebases levels to start at zero and never jumps down by more than one: a row cannot be the
    /// child of a level it skipped, and an orphan deep level attaches to the nearest real ancestor.
    /// </summary>
    private static List<int> Normalise(List<int> levels)
    {
        if (levels.Count == 0) return levels;
        int floor = levels.Min();
        var result = new List<int>(levels.Count);
        int previous = -1;
        foreach (int raw in levels)
        {
            int level = Math.Max(0, raw - floor);
            // Only upward jumps are capped, and the first row never is: raw levels 2,3,5,3 rebase
            // to 0,1,3,1 and become 0,1,2,1.
            if (previous >= 0 && level > previous + 1) level = previous + 1;
            result.Add(level);
            previous = level;
        }
        return result;
    }

    private static int OutlineDepth(string cell)
    {
        string number = cell.Trim().TrimEnd('.');
        // "1.2.3" gives 2, "1.2." gives 1 and "3" gives 0.
        return number.Length == 0 ? 0 : number.Count(symbol => symbol == '.');
    }

    private static int Indent(string cell)
    {
        int indent = 0;
        foreach (char symbol in cell)
        {
            // A tab counts as four spaces. Counting stops at the first other character.
            if (symbol == ' ') indent++;
            else if (symbol == '\t') indent += 4;
            else break;
        }
        return indent;
    }

    private static bool Matches(IReadOnlyList<string> headers, int column, string[] names)
    {
        if (column >= headers.Count) return false;
        string header = headers[column].Trim().ToLowerInvariant();
        // "level 2" matches "level" but "levels" does not. Lower-casing makes the match
        // case-insensitive.
        return names.Any(name => header == name || header.StartsWith(name + " ", StringComparison.Ordinal));
    }

    /// <summary>
    /// Rows can be ragged, so the widest row sets the width. Cell returns empty past a row's end.
    /// </summary>
    private static int Width(List<IReadOnlyList<string>> body) =>
        body.Count == 0 ? 0 : body.Max(row => row.Count);

    private static string Cell(IReadOnlyList<string> row, int column) =>
        column >= 0 && column < row.Count ? row[column] : string.Empty;

    /// <summary>
    /// Matches "1", "1.2" and "1.2.", but not ".1" or "1..2".
    /// </summary>
    [GeneratedRegex(@"^\d+(\.\d+)*\.?$")] private static partial Regex Outline();
}
