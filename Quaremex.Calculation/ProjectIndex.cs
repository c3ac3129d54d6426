using Quaremex.Domain;

namespace Quaremex.Calculation;

/// <summary>
/// Read-only view over a <see cref="BomProject"/> with its identity and relationship indexes built once.
/// </summary>
public sealed class ProjectIndex : IProjectLookup
{
    private readonly Dictionary<Guid, Item> items;
    private readonly Dictionary<Guid, SubstitutionGroup> groups;
    private readonly Dictionary<Guid, List<Usage>> children;

    public ProjectIndex(BomProject project)
    {
        ArgumentNullException.ThrowIfNull(project);
        Project = project;
        // Repeated ids keep the first entry in project order; ToDictionary alone would throw on a
        // duplicate key.
        items = project.Items.GroupBy(item => item.Id).ToDictionary(group => group.Key, group => group.First());
        groups = project.Groups.GroupBy(group => group.Id).ToDictionary(group => group.Key, group => group.First());
        // Sorting once here keeps Children cheap; OrderBy is stable, so usages with equal Order
        // keep project order.
        children = project.Usages.GroupBy(usage => usage.ParentId).ToDictionary(group => group.Key, group => group.OrderBy(usage => usage.Order).ToList());
    }

    /// <summary>The underlying <c>BomProject</c>.</summary>
    public BomProject Project { get; }

    /// <summary>Item by id (the first one when the id repeats), or <c>null</c> when it is missing.</summary>
    public Item? FindItem(Guid id) => items.GetValueOrDefault(id);

    /// <summary>Substitution group by id (the first one when the id repeats), or <c>null</c> when it is missing.</summary>
    public SubstitutionGroup? FindGroup(Guid id) => groups.GetValueOrDefault(id);

    /// <summary>The child usages of <paramref name="parentId"/>, ordered by <c>Usage.Order</c>.</summary>
    public IReadOnlyList<Usage> Children(Guid parentId) => children.TryGetValue(parentId, out var list) ? list : new List<Usage>();

    /// <summary><c>true</c> when the item has at least one child usage.</summary>
    public bool HasChildren(Guid parentId) => children.ContainsKey(parentId);
}
