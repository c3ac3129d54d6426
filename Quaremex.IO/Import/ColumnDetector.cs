namespace Quaremex.IO.Import;

/// <summary>
/// Guesses a mapping of spreadsheet columns onto BOM fields.
///
/// Which field a column holds is a question of names. The reviewer sees these guesses and
/// corrects them, so the detector is allowed to be partial — unmapped headers simply stay
/// with <see cref="ImportField.Ignore"/>.
/// </summary>
public static class ColumnDetector
{
    /// <summary>Header vocabulary, in Russian and English, per canonical field.</summary>
    private static readonly Dictionary<ImportField, string[]> Synonyms = new()
    {
        [ImportField.Code] = ["код", "обозначение", "артикул", "шифр", "code", "part number", "pn", "mpn", "sku", "децимальный номер"],
        [ImportField.Name] = ["наименование", "название", "имя", "описание", "деталь", "позиция", "name", "description", "title"],
        [ImportField.Quantity] = ["кол-во", "количество", "кол", "колич", "qty", "quantity", "amount", "норма", "расход"],
        [ImportField.Unit] = ["ед", "ед.", "ед.изм", "ед. изм.", "единица", "единица измерения", "uom", "unit", "измерение"],
        [ImportField.Price] = ["цена", "стоимость", "цена за ед", "price", "unit price", "cost"],
        [ImportField.Time] = ["время", "трудоёмкость", "трудоемкость", "норма времени", "нормо-час", "нормо-часы", "time", "hours", "labour", "labor"],
        [ImportField.Kind] = ["тип", "вид", "категория", "раздел", "kind", "type", "category"],
        [ImportField.Position] = ["поз", "поз.", "позиция", "№", "номер", "item no"],
        [ImportField.RefDes] = ["обозначение мест", "позиционное обозначение", "refdes", "reference", "designator", "места"],
        [ImportField.Scrap] = ["отход", "% отхода", "потери", "брак", "scrap", "attrition", "waste"],
        [ImportField.Multiple] = ["кратность", "упаковка", "фасовка", "multiple", "pack"],
        [ImportField.Note] = ["примечание", "коммент", "комментарий", "note", "comment", "remark"],
    };

    /// <summary>
    /// Produces one mapping per header.
    ///
    /// <para>The hierarchy column and the parent column are claimed by the plan before anything
    /// else, because they are the two headers whose names would otherwise invite a wrong guess:
    /// a column titled "№" would be claimed as <see cref="ImportField.Position"/>
    /// and that would be a mistake. Claiming them first means the detector describes what they
    /// are rather than what they might be.</para>
    /// <para>No field is mapped twice. When two headers compete for one synonym — "Quantity" and
    /// "Quantity per assembly" — the first wins and the rest stay ignored; the reviewer can still
    /// promote them.</para>
    /// </summary>
    public static IReadOnlyList<ColumnMapping> Detect(IReadOnlyList<string> headers, HierarchyPlan plan)
    {
        ArgumentNullException.ThrowIfNull(headers);
        ArgumentNullException.ThrowIfNull(plan);

        List<ColumnMapping> mapped = new();
        HashSet<ImportField> taken = new();
        HashSet<int> structural = new();
        // Only level-column and outline-number plans reserve Column here, and a negative value means the
        // plan names no column, so nothing is reserved.
        if (plan.Mode is
            HierarchyMode.LevelColumn or
            HierarchyMode.OutlineNumber &&
            plan.Column >= 0)
        {
            structural.Add(plan.Column);
        }
        // For parent-child plans only ParentColumn is reserved. Reserved columns never enter
        // taken, so they keep no field from a later header.
        if (plan.Mode == HierarchyMode.ParentChild)
        {
            structural.Add(plan.ParentColumn);
        }

        for (int i = 0; i < headers.Count; i++)
        {
            // A null header becomes empty, which Match maps to Ignore. Every index still gets
            // exactly one mapping, in header order.
            string header = headers[i]?.Trim() ?? string.Empty;

            if (structural.Contains(i))
            {
                mapped.Add(new(i, header, ImportField.Ignore, null));
                continue;
            }

            ImportField field = Match(header);
            // Headers are scanned left to right, so the leftmost header keeps a contested field.
            if (field != ImportField.Ignore && !taken.Add(field))
            {
                // Second header claiming the same field — leave it for the reviewer.
                field = ImportField.Ignore;
            }

            mapped.Add(new(i, header, field, null));
        }

        return mapped;
    }

    public static ImportField Match(string header)
    {
        // Example: " Кол-во: " normalises to "кол-во", an exact Quantity synonym.
        string normalised = (header ?? string.Empty)
            .Trim()
            .ToLowerInvariant()
            .TrimEnd(':', '.', ',');

        if (normalised.Length == 0)
        {
            return ImportField.Ignore;
        }

        // Exact matches win over partial ones, whichever field they belong to. The second pass
        // keeps the prefix and substring matching for the headers that have no exact
        // counterpart at all.
        foreach ((ImportField field, string[] names) in Synonyms)
        {
            // A synonym listed under two fields, such as "позиция", resolves to whichever field
            // the dictionary yields first.
            if (names.Any(name => normalised == name))
            {
                return field;
            }
        }

        ImportField best = ImportField.Ignore;
        int longest = 0;
        foreach ((ImportField field, string[] names) in Synonyms)
        {
            // Example: "количество, шт" has no exact match but contains "количество", so it maps
            // to Quantity. The longest synonym inside the header wins, so "цена за единицу" is Price
            // by "цена за ед" and not Unit by "ед"; on a tie the field enumerated first keeps it.
            int length = names.Where(name => normalised.Contains(name, StringComparison.Ordinal))
                .Select(name => name.Length).DefaultIfEmpty(0).Max();
            if (length > longest)
            {
                best = field;
                longest = length;
            }
        }

        return best;
    }

    /// <summary>
    /// Finds the row that holds the column titles.
    ///
    /// <para>Exchange workbooks often open with a title and a revision stamp above the table
    /// proper. A title line holds one cell filled in; the header row is the wide one with the
    /// names in it. Only rows with at least two filled cells are candidates, and the candidate
    /// is the row with the most recognised names among the first ten rows. When no row holds a
    /// recognised name, the first row is taken.</para>
    /// </summary>
    public static int DetectHeaderRow(
        IReadOnlyList<IReadOnlyList<string>> rows)
    {
        ArgumentNullException.ThrowIfNull(rows);

        int best = 0;
        int bestScore = -1;

        // Only the first ten rows are examined, and an empty list yields 0.
        for (int row = 0; row < Math.Min(rows.Count, 10); row++)
        {
            IReadOnlyList<string> cells = rows[row];
            int filled = cells.Count(cell => !string.IsNullOrWhiteSpace(cell));
            // One-cell rows are skipped whatever they hold, so a title line never competes.
            if (filled < 2)
            {
                continue;
            }

            // Blank or unrecognised cells add nothing to the score.
            int score = cells.Count(cell => Match(cell) != ImportField.Ignore);
            // The comparison is strict, so on a tie the earlier row is kept.
            if (score > bestScore)
            {
                bestScore = score;
                best = row;
            }
        }

        // A best score of zero means no recognised name in any candidate, so row 0 is returned.
        return bestScore > 0 ? best : 0;
    }
}
