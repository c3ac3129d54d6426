/*
 * Lists the places where an item occurs in a project, either used directly or as a member of a
 * group that a usage points to. Each place also gets the chain of parent items above it. Find
 * resolves parents through a ProjectIndex built once per call and hands that index to PathTo for
 * the upward walk. IsUsed checks usages and group membership only and resolves no parents.
 */
using Quaremex.Domain;

namespace Quaremex.Calculation;

/// <summary>The occurrences of an item across the project tree.</summary>
public static class WhereUsed
{
    /// <summary>Find every place where an item is used.</summary>
    public static IReadOnlyList<UsagePlace> Find(BomProject project, Guid itemId)
    {
        ArgumentNullException.ThrowIfNull(project);
        var index = new ProjectIndex(project);
        var places = new List<UsagePlace>();

        // Direct usages; a usage whose parent the index cannot resolve is skipped.
        foreach (var usage in project.Usages.Where(usage => usage.ItemId == itemId))
        {
            var parent = index.FindItem(usage.ParentId);
            if (parent is not null)
            {
                places.Add(new UsagePlace(parent, usage, PathTo(project, index, parent)));
            }
        }

        // An item that is used directly and is also a group member gets a place for each, with no
        // deduplication.
        foreach (var group in project.Groups.Where(group => group.Contains(itemId)))
        {
            foreach (var usage in project.Usages.Where(usage => usage.GroupId == group.Id))
            {
                var parent = index.FindItem(usage.ParentId);
                if (parent is not null)
                {
                    places.Add(new UsagePlace(parent, usage, PathTo(project, index, parent)));
                }
            }
        }

        return places;
    }

    /// <summary>Whether an item is used somewhere (directly or as an alternative).</summary>
    public static bool IsUsed(BomProject project, Guid itemId)
    {
        ArgumentNullException.ThrowIfNull(project);
        // Group membership counts even when no usage points to that group, so this can be true
        // while Find returns no places.
        return project.Usages.Any(usage => usage.ItemId == itemId)
            || project.Groups.Any(group => group.Contains(itemId));
    }

    /// <summary>
    /// Builds the path root first by walking up through the first usage of each item in project
    /// order; an item with several parents contributes only one chain.
    /// </summary>
    private static IReadOnlyList<Item> PathTo(BomProject project, ProjectIndex index, Item item)
    {
        var path = new List<Item> { item };
        var seen = new HashSet<Guid> { item.Id };
        var current = item;
        while (true)
        {
            var usage = project.Usages.FirstOrDefault(usage => usage.ItemId == current.Id);
            if (usage is null)
            {
                break;
            }

            var parent = index.FindItem(usage.ParentId);
            // The seen set stops the walk on a cycle in the usage data, and a parent missing from
            // the index ends it as well.
            if (parent is null || !seen.Add(parent.Id))
            {
                break;
            }

            // Inserting at 0 keeps the root first: if Find passes Plate and Plate is used in
            // Frame, the result is Frame, Plate.
            path.Insert(0, parent);
            current = parent;
        }

        return path;
    }
}
