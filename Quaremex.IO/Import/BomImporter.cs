using System;
using System.Collections.Generic;
using System.Linq;
using Quaremex.Domain;
using Quaremex.Domain.Text;
using Res = Quaremex.IO.Resources.Strings;

namespace Quaremex.IO.Import;

/// <summary>What an import produced, so the user can review it before keeping it.</summary>
public sealed record ImportResult(
    BomProject Project,
    Guid RootId,
    int ItemsCreated,
    int UsagesCreated,
    IReadOnlyList<ImportNote> Notes);

/// <summary>Everything an import needs: the grid, the columns and where the tree starts.</summary>
public sealed record ImportRequest
{
    public required IReadOnlyList<IReadOnlyList<string>> Rows { get; init; }
    public required IReadOnlyList<ColumnMapping> Mappings { get; init; }
    public HierarchyPlan Plan { get; init; } = HierarchyPlan.Flat;
    public int HeaderRow { get; init; }
    public string RootName { get; init; } = Res.DefaultRootName;
    public BomProject? Target { get; init; }
    public Guid? RootId { get; init; }
}

/// <summary>
/// Turns a spreadsheet section into BOM entities.
///
/// One row is one position. When the file has a hierarchy, rows arrive flat and the tree is
/// rebuilt from the indentation; when it doesn't, every position hangs directly under the
/// assembly the user chose. Levels that don't line up – a sub-part with no parent in the
/// file, an empty code – don't stop the import: they come back as notes beside a result the
/// user is free to keep or throw away.
/// </summary>
public static class BomImporter
{
    public static ImportResult Import(ImportRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        var project = request.Target ?? new BomProject();
        var notes = new List<ImportNote>();
        var body = request.Rows.Skip(request.HeaderRow + 1).ToList();
        var levels = HierarchyDetector.Levels(body, request.Plan);

        var itemsBefore = project.Items.Count;
        var usagesBefore = project.Usages.Count;

        EnsureCustomColumns(project, request.Mappings);

        var productRow = request.RootId == null ? SingleProductRow(levels) : null;
        var parents = new Dictionary<int, Guid>();
        Guid rootId;
        Item? root = null;

        // A RootId that is not in the project falls through to a new titled root, because
        // productRow is null whenever RootId is set.
        if (request.RootId is { } existing && project.FindItem(existing) is not null)
        {
            rootId = existing;
            parents[0] = rootId;
        }
        else if (productRow is null)
        {
            root = new Item { Name = request.RootName, Kind = ItemKind.Assembly, Unit = "шт" };
            rootId = root.Id;
            parents[0] = rootId;
        }
        else
        {
            var product = Resolve(project, body[productRow.Value], request.Mappings, notes, productRow.Value + request.HeaderRow + 2);
            product.Kind = ItemKind.Assembly;
            rootId = product.Id;
            // The product takes level 0 itself, so its children at level 1 find it here. Key 0
            // stays empty; the product row is the only level-0 row, and it is skipped below.
            parents[1] = rootId;
        }

        // A root is pinned only when the caller did not pick one, and never twice.
        if (request.RootId is null && !project.PinnedRoots.Contains(rootId))
            project.PinnedRoots.Add(rootId);

        for (var index = 0; index < body.Count; index++)
        {
            if (index == productRow)
                continue;

            // Spreadsheet row number of this body row: skip the header (+1), then count from one
            // (+1). With HeaderRow 0, body index 0 is row 2.
            var line = index + request.HeaderRow + 2;
            // Rows beyond the detected levels count as top level.
            var level = levels.Count > index ? levels[index] : 0;

            // A row whose level has no parent yet goes under the root, with a note.
            if (!parents.TryGetValue(level, out var parent))
            {
                parent = rootId;
                notes.Add(new ImportNote(line, Res.ImportLevelMismatch));
            }

            var known = project.Items.Count;
            var item = Resolve(project, body[index], request.Mappings, notes, line);
            if (item.Name.Length == 0 && item.Code.Length == 0)
            {
                // The blank item Resolve has just added leaves the catalogue again.
                if (project.Items.Count > known)
                    project.Items.Remove(item);
                notes.Add(new ImportNote(line, Res.ImportNoCodeOrName));
                continue;
            }

            var usage = new Usage { ParentId = parent, ItemId = item.Id, Unit = item.Unit, Order = project.NextOrder(parent) };
            ApplyUsage(usage, body[index], request.Mappings, notes, line);
            project.Usages.Add(usage);

            // Children of this row sit one level deeper. Deeper entries left over from an earlier
            // branch are dropped so later rows cannot hang under a stale parent. After rows at
            // levels 0, 1, 2, a row at level 0 leaves only keys 0 and 1.
            parents[level + 1] = item.Id;
            foreach (var key in parents.Keys.Where(key => key > level + 1).ToList())
                parents.Remove(key);
        }

        // The titled root joins the catalogue after the rows, so a row named like the file is not
        // matched to it by name and made its own child.
        if (root is not null)
            project.Items.Insert(itemsBefore, root);

        // Counts are differences, so with a Target only new entities count. Updated items do not.
        return new ImportResult(project, rootId, project.Items.Count - itemsBefore, project.Usages.Count - usagesBefore, notes);
    }

    /// <summary>
    /// A file about one product has a single row with no parent above it – everything else hangs
    /// off it. Choosing the product as the root then means taking that row, so its position gets
    /// the quantity and notes the chosen title would never own up to. Several root rows, or rows
    /// at no level at all, are several roots and keep the title on top.
    /// </summary>
    private static int? SingleProductRow(IReadOnlyList<int> levels)
    {
        var roots = levels.Select((level, index) => (level, index)).Where(pair => pair.level == 0).ToList();
        // Exactly one top row and at least one deeper row. Levels [0,1,1,2] give 0; [0,0,1] and
        // [0] give null.
        return roots.Count == 1 && levels.Any(level => level > 0) ? roots[0].index : null;
    }

    /// <summary>A catalog key that names no catalog column yet must become one, or it is orphaned.</summary>
    private static void EnsureCustomColumns(BomProject project, IReadOnlyList<ColumnMapping> mappings)
    {
        // New custom columns are numeric and summed. They are named by header, or by key when the
        // header is blank.
        foreach (var mapping in mappings.Where(mapping => mapping.Field == ImportField.Custom && mapping.ColumnKey is not null))
        {
            if (project.FindColumn(mapping.ColumnKey!) is null)
                project.Columns.Add(new ColumnDefinition
                {
                    Key = mapping.ColumnKey!,
                    Name = string.IsNullOrWhiteSpace(mapping.Header) ? mapping.ColumnKey! : mapping.Header,
                    Type = ColumnType.Number,
                    Aggregate = Aggregation.Sum,
                });
        }
    }

    /// <summary>An existing item is updated rather than duplicated, so re-importing a price list is safe.</summary>
    private static Item Resolve(BomProject project, IReadOnlyList<string> row, IReadOnlyList<ColumnMapping> mappings,
        List<ImportNote> notes, int line)
    {
        var code = Value(row, mappings, ImportField.Code).Trim();
        var name = Value(row, mappings, ImportField.Name).Trim();

        // A row with neither a code nor a name falls back to its first cell.
        if (name.Length == 0 && code.Length == 0)
            name = row.Count > 0 ? row[0].Trim() : string.Empty;

        // With a code, the match is by code. Without one, it is the first item whose name matches,
        // ignoring case in the current culture.
        var found = code.Length > 0
            ? project.FindItemByCode(code)
            : project.Items.FirstOrDefault(item => string.Equals(item.Name, name, StringComparison.CurrentCultureIgnoreCase));
        var item = found ?? new Item();
        if (found is null)
            project.Items.Add(item);

        // Blank cells keep the values an existing item already has.
        item.Code = code.Length > 0 ? code : item.Code;
        item.Name = name.Length > 0 ? name : item.Name;

        var unit = Value(row, mappings, ImportField.Unit).Trim();
        if (unit.Length > 0)
        {
            var known = Units.Find(unit);
            // An unknown unit leaves the item's current unit, and the note names both.
            if (known is null)
                notes.Add(new ImportNote(line, string.Format(System.Globalization.CultureInfo.CurrentCulture, Res.ImportUnknownUnit, unit, item.Unit)));
            else
                item.Unit = known.Code;
        }

        var price = Number(row, mappings, ImportField.Price);
        if (price is not null) item.Price = price;

        var time = Number(row, mappings, ImportField.Time);
        if (time is not null) item.TimePerUnit = time;

        var kind = Value(row, mappings, ImportField.Kind).Trim();
        if (kind.Length > 0)
            item.Kind = KindOf(kind) ?? item.Kind;

        var note = Value(row, mappings, ImportField.Note).Trim();
        if (note.Length > 0) item.Note = note;

        foreach (var mapping in mappings.Where(mapping => mapping.Field == ImportField.Custom && mapping.ColumnKey is not null))
        {
            var text = Cell(row, mapping.Index);
            // Numeric cells go to Values and other non-blank text to Texts. Blank cells change
            // neither.
            if (NumberText.TryParse(text, out var number))
                item.Values[mapping.ColumnKey!] = number;
            else if (text.Trim().Length > 0)
                item.Texts[mapping.ColumnKey!] = text.Trim();
        }

        return item;
    }

    private static void ApplyUsage(Usage usage, IReadOnlyList<string> row, IReadOnlyList<ColumnMapping> mappings,
        List<ImportNote> notes, int line)
    {
        var quantity = Value(row, mappings, ImportField.Quantity).Trim();
        if (quantity.Length > 0)
        {
            var plain = NumberText.ParseOrNull(quantity);
            // A plain number is tried first, then free text. Letters mean the number was guessed
            // from prose, so the user is told what was read.
            usage.Quantity = plain ?? LineParser.Parse(quantity).Quantity;
            if (quantity.Any(char.IsLetter))
                notes.Add(new ImportNote(line, string.Format(System.Globalization.CultureInfo.CurrentCulture, Res.ImportQuantityParsed, quantity, usage.Quantity)));
        }

        var scrap = Number(row, mappings, ImportField.Scrap);
        if (scrap is not null)
            usage.ScrapFraction = scrap > 1 ? scrap.Value / 100m : scrap.Value;

        var multiple = Number(row, mappings, ImportField.Multiple);
        // Zero or negative multiples are ignored.
        if (multiple is not null && multiple > 0)
            usage.RoundingMultiple = multiple;

        var position = Value(row, mappings, ImportField.Position).Trim();
        if (position.Length > 0) usage.Position = position;

        var refDes = Value(row, mappings, ImportField.RefDes).Trim();
        if (refDes.Length > 0) usage.RefDes = refDes;
    }

    private static ItemKind? KindOf(string text) => text.Trim().ToLowerInvariant() switch
    {
        "сборка" or "сборочная единица" or "сб" or "assembly" or "сб.ед" or "сб.единица" => ItemKind.Assembly,
        "деталь" or "part" => ItemKind.Part,
        "покупное" or "покупной" or "покупные" or "purchased" => ItemKind.Purchased,
        "стандарт" or "standard" or "стандартное" or "стандартное изделие" => ItemKind.Standard,
        "материал" or "material" => ItemKind.Material,
        "работа" or "услуга" or "операция" or "work" or "operation" => ItemKind.Work,
        "прочее" or "other" => ItemKind.Other,
        _ => null,
    };

    private static string Value(IReadOnlyList<string> row, IReadOnlyList<ColumnMapping> mappings, ImportField field)
    {
        // When a field is mapped twice, the first mapping wins.
        var mapping = mappings.FirstOrDefault(candidate => candidate.Field == field);
        return mapping is null ? string.Empty : Cell(row, mapping.Index);
    }

    private static decimal? Number(IReadOnlyList<string> row, IReadOnlyList<ColumnMapping> mappings, ImportField field)
        => NumberText.ParseOrNull(Value(row, mappings, field));

    /// <summary>
    /// Indices outside the row read as blank, so short rows import as empty cells.
    /// </summary>
    private static string Cell(IReadOnlyList<string> row, int index) => index < 0 || index >= row.Count ? string.Empty : row[index];
}
