namespace Quaremex.Domain;

/// <summary>
/// Root of the whole model: items are defined once and linked into a tree only through Usages, so
/// an item can appear under several parents.
/// </summary>
public sealed class BomProject : IProjectLookup
{
    public string Name { get; set; } = "Новый проект БОМ";
    public CostingSettings Costing { get; set; } = new();
    public List<ColumnDefinition> Columns { get; init; } = [.. ColumnDefinition.Builtin()];
    public List<Item> Items { get; init; } = [];
    public List<Usage> Usages { get; init; } = [];
    public List<SubstitutionGroup> Groups { get; init; } = [];
    public List<Scenario> Scenarios { get; init; } = [new()];
    public Guid? ActiveScenarioId { get; set; }
    public List<Guid> PinnedRoots { get; init; } = [];

    /// <summary>
    /// Never returns null: an empty scenario list is refilled with a default, and an unknown or
    /// null ActiveScenarioId falls back to the first scenario.
    /// </summary>
    public Scenario ActiveScenario
    {
        get
        {
            // This getter mutates Scenarios, so reading it on an empty project adds an entry.
            if (Scenarios.Count == 0) Scenarios.Add(new Scenario());
            return Scenarios.FirstOrDefault(scenario => scenario.Id == ActiveScenarioId) ?? Scenarios[0];
        }
    }

    public Item? FindItem(Guid id) => Items.FirstOrDefault(item => item.Id == id);
    /// <summary>
    /// Items with a blank code never match, so a blank search code finds nothing; otherwise the
    /// first case-insensitive match wins if codes repeat.
    /// </summary>
    public Item? FindItemByCode(string code) => Items.FirstOrDefault(item =>
        !string.IsNullOrWhiteSpace(item.Code) &&
        string.Equals(item.Code, code, StringComparison.OrdinalIgnoreCase));
    public SubstitutionGroup? FindGroup(Guid id) => Groups.FirstOrDefault(group => group.Id == id);
    public ColumnDefinition? FindColumn(string key) => Columns.FirstOrDefault(column => string.Equals(column.Key, key, StringComparison.Ordinal));
    public IEnumerable<Usage> ChildrenOf(Guid parentId) =>
        Usages.Where(usage => usage.ParentId == parentId).OrderBy(usage => usage.Order);
    public bool HasChildren(Guid itemId) => Usages.Any(usage => usage.ParentId == itemId);

    /// <summary>
    /// A root is an item that has children but is never used as a child. Pinned items are appended
    /// even if they are leaves or used elsewhere, without duplicates.
    /// </summary>
    public IReadOnlyList<Item> Roots()
    {
        var used = Usages.Select(usage => usage.ItemId).ToHashSet();
        var parents = Usages.Select(usage => usage.ParentId).ToHashSet();
        // An item with no usages at all is neither parent nor child, so it is not a root unless
        // pinned.
        var values = Items.Where(item => parents.Contains(item.Id) && !used.Contains(item.Id)).ToList();
        foreach (var id in PinnedRoots)
        {
            var item = FindItem(id);
            if (item is not null && values.All(existing => existing.Id != item.Id)) values.Add(item);
        }
        return values;
    }

    /// <summary>
    /// Returns one past the highest existing order, not the count, so gaps left by removals are
    /// kept; orders 0, 1, 5 give 6.
    /// </summary>
    public int NextOrder(Guid parentId)
    {
        var values = Usages.Where(usage => usage.ParentId == parentId).ToList();
        return values.Count == 0 ? 0 : values.Max(usage => usage.Order) + 1;
    }

    /// <summary>
    /// Removes every link to the item: usages in both directions, pins and group memberships.
    /// Groups whose BaseItemId is this item keep that id.
    /// </summary>
    public void RemoveItem(Guid id)
    {
        Items.RemoveAll(item => item.Id == id);
        // Dropping usages where the item is the parent detaches its children, which may turn them
        // into new roots.
        Usages.RemoveAll(usage => usage.ItemId == id || usage.ParentId == id);
        PinnedRoots.RemoveAll(pinned => pinned == id);
        foreach (var group in Groups) group.Members.RemoveAll(member => member.ItemId == id);
    }

    public void RemoveUsage(Guid usageId)
    {
        var usage = Usages.FirstOrDefault(candidate => candidate.Id == usageId);
        if (usage is null) return;
        Usages.Remove(usage);
    }

    /// <summary>
    /// Deep copy that keeps every id, so ids in scenarios, groups and pins stay valid in the copy.
    /// </summary>
    public BomProject Clone()
    {
        var copy = new BomProject
        {
            Name = Name,
            Costing = Costing.Clone(),
            ActiveScenarioId = ActiveScenarioId
        };
        // The initializers already hold built-in columns and one default scenario; clearing first
        // avoids duplicating them.
        copy.Columns.Clear();
        copy.Columns.AddRange(Columns.Select(column => column.Clone()));
        copy.Items.AddRange(Items.Select(item => item.Clone()));
        copy.Usages.AddRange(Usages.Select(usage => usage.Clone()));
        copy.Groups.AddRange(Groups.Select(group => group.Clone()));
        copy.Scenarios.Clear();
        copy.Scenarios.AddRange(Scenarios.Select(scenario => scenario.Clone()));
        copy.PinnedRoots.AddRange(PinnedRoots);
        return copy;
    }
}

/// <summary>
/// Value columns are keyed by Key, matched ordinally and case-sensitively; a column with a Formula
/// counts as computed.
/// </summary>
public sealed class ColumnDefinition
{
    public const string PriceKey = "price";
    public const string TimeKey = "time";
    public const string AmountKey = "amount";
    public const string LabourKey = "labour";

    public required string Key { get; init; }
    public string Name { get; set; } = string.Empty;
    public ColumnType Type { get; set; }
    public string? Unit { get; set; }
    public int Precision { get; set; } = 2;
    public Aggregation Aggregate { get; set; }
    public string? Formula { get; set; }
    public bool EmptyAsZero { get; set; }
    public bool ShowInTree { get; set; } = true;
    public bool ShowInSummary { get; set; } = true;
    public bool IsBuiltIn { get; set; }
    public bool IsComputed => !string.IsNullOrWhiteSpace(Formula);

    public ColumnDefinition Clone() => new()
    {
        Key = Key,
        Name = Name,
        Type = Type,
        Unit = Unit,
        Precision = Precision,
        Aggregate = Aggregate,
        Formula = Formula,
        EmptyAsZero = EmptyAsZero,
        ShowInTree = ShowInTree,
        ShowInSummary = ShowInSummary,
        IsBuiltIn = IsBuiltIn
    };

    /// <summary>
    /// Each call builds new instances, so editing a project's columns never changes another
    /// project's defaults.
    /// </summary>
    public static IEnumerable<ColumnDefinition> Builtin() =>
    [
        new ColumnDefinition { Key = PriceKey, Name = "Цена", Type = ColumnType.Money, Precision = 2,
            Aggregate = Aggregation.None, ShowInTree = false, IsBuiltIn = true },
        new ColumnDefinition { Key = AmountKey, Name = "Сумма", Type = ColumnType.Money, Precision = 2,
            Aggregate = Aggregation.Rollup, Formula = "price * QTY_TOTAL", IsBuiltIn = true },
        new ColumnDefinition { Key = TimeKey, Name = "Время", Type = ColumnType.Time, Unit = "ч", Precision = 2,
            Aggregate = Aggregation.None, ShowInTree = false, IsBuiltIn = true },
        new ColumnDefinition { Key = LabourKey, Name = "Трудоёмкость", Type = ColumnType.Time, Unit = "ч",
            Precision = 2, Aggregate = Aggregation.Rollup, Formula = "time * QTY_TOTAL", IsBuiltIn = true }
    ];
}
