/*
 * Holds a bill of materials as flat lists: items, usages that link a parent item to a child item
 * with a sort order, substitution groups, scenarios and manually pinned root ids. The tree is
 * never stored as nesting; ChildrenOf, HasChildren, Roots and NextOrder rebuild it on demand by
 * scanning Usages by ParentId. Every lookup is a linear first-match scan, so duplicate ids or
 * codes resolve to the earliest entry. RemoveItem cascades over usages, pins and group members,
 * and Clone rebuilds every collection through each element's own Clone.
 */
namespace Quaremex.Domain;

public sealed class BomProject : IProjectLookup
{
    public string Name { get; set; } = Resources.Strings.NewProject;

    public CostingSettings Costing { get; set; } = new();

    /// <summary>Колонки дерева: встроенные и пользовательские.</summary>
    public List<ColumnDefinition> Columns { get; init; } = [.. ColumnDefinition.Builtin()];

    public List<Item> Items { get; init; } = [];

    public List<Usage> Usages { get; init; } = [];

    public List<SubstitutionGroup> Groups { get; init; } = [];

    /// <summary>
    /// Starts with one scenario so ActiveScenario has something to fall back to.
    /// </summary>
    public List<Scenario> Scenarios { get; init; } = [new Scenario()];

    public Guid? ActiveScenarioId { get; set; }

    /// <summary>Детали, явно добавленные в корень вручную.</summary>
    public List<Guid> PinnedRoots { get; init; } = [];

    public Scenario ActiveScenario
    {
        get
        {
            // The getter mutates the project: if every scenario was removed, a fresh one is added
            // before returning.
            if (Scenarios.Count == 0)
            {
                Scenarios.Add(new Scenario());
            }

            // A null or unmatched ActiveScenarioId falls back to the first scenario rather than
            // failing.
            return Scenarios.FirstOrDefault(scenario => scenario.Id == ActiveScenarioId)
                   ?? Scenarios[0];
        }
    }

    public Item? FindItem(Guid id) => Items.FirstOrDefault(item => item.Id == id);

    /// <summary>
    /// Items with a blank code are skipped, so searching for an empty code returns null; the
    /// comparison ignores case.
    /// </summary>
    public Item? FindItemByCode(string code) =>
        Items.FirstOrDefault(item => !string.IsNullOrWhiteSpace(item.Code)
                                     && string.Equals(item.Code, code, StringComparison.OrdinalIgnoreCase));

    public SubstitutionGroup? FindGroup(Guid id) => Groups.FirstOrDefault(group => group.Id == id);

    public ColumnDefinition? FindColumn(string key) =>
        Columns.FirstOrDefault(column => string.Equals(column.Key, key, StringComparison.Ordinal));

    public IEnumerable<Usage> ChildrenOf(Guid parentId) =>
        Usages.Where(usage => usage.ParentId == parentId).OrderBy(usage => usage.Order);

    public bool HasChildren(Guid itemId) => Usages.Any(usage => usage.ParentId == itemId);

    /// <summary>Корневые детали: имеют состав, но сами не входят ни в один состав, плюс закреплённые вручную.</summary>
    public IReadOnlyList<Item> Roots()
    {
        // An item is a derived root only if it parents some usage and is never a child. Example:
        // pump→body→casting gives only pump. Items with no usages at all, or inside a cycle, never
        // qualify unless pinned.
        var used = Usages.Select(usage => usage.ItemId).ToHashSet();
        var parents = Usages.Select(usage => usage.ParentId).ToHashSet();
        var roots = Items.Where(item => parents.Contains(item.Id) && !used.Contains(item.Id)).ToList();

        // Pins are appended after the derived roots, skipping ids already present or no longer in
        // Items.
        foreach (var pinnedId in PinnedRoots)
        {
            var pinned = FindItem(pinnedId);
            if (pinned is not null && roots.All(existing => existing.Id != pinned.Id))
            {
                roots.Add(pinned);
            }
        }

        return roots;
    }

    public int NextOrder(Guid parentId)
    {
        var siblings = Usages.Where(usage => usage.ParentId == parentId).ToList();
        // Max plus one, not the count, so gaps left by removals cannot cause repeats: orders 0, 1,
        // 4 give 5.
        return siblings.Count == 0 ? 0 : siblings.Max(usage => usage.Order) + 1;
    }

    /// <summary>Удаляет деталь, все связи с её участием, закрепление в корне и членство в группах замен.</summary>
    public void RemoveItem(Guid id)
    {
        Items.RemoveAll(item => item.Id == id);
        // Only direct links go; the removed item's children keep their own usages and can surface
        // as roots.
        Usages.RemoveAll(usage => usage.ItemId == id || usage.ParentId == id);
        PinnedRoots.RemoveAll(pinned => pinned == id);

        foreach (var group in Groups)
        {
            group.Members.RemoveAll(member => member.ItemId == id);
        }
    }

    public void RemoveUsage(Guid usageId)
    {
        var usage = Usages.FirstOrDefault(candidate => candidate.Id == usageId);
        // An unknown usage id is ignored.
        if (usage is null)
        {
            return;
        }

        Usages.Remove(usage);
    }

    public BomProject Clone()
    {
        var project = new BomProject
        {
            Name = Name,
            Costing = Costing.Clone(),
            ActiveScenarioId = ActiveScenarioId
        };

        // The initializer pre-fills Columns with the built-ins and Scenarios with one new
        // scenario, so both are cleared before copying; the other lists start empty.
        project.Columns.Clear();
        project.Columns.AddRange(Columns.Select(column => column.Clone()));
        project.Items.AddRange(Items.Select(item => item.Clone()));
        project.Usages.AddRange(Usages.Select(usage => usage.Clone()));
        project.Groups.AddRange(Groups.Select(group => group.Clone()));
        project.Scenarios.Clear();
        project.Scenarios.AddRange(Scenarios.Select(scenario => scenario.Clone()));
        project.PinnedRoots.AddRange(PinnedRoots);
        return project;
    }
}
