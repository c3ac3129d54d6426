/*
 * Checks a BOM project for problems and answers whether a new parent-child link would close a
 * loop. Validate builds one ProjectIndex for lookups, then makes three passes: duplicate item
 * codes, then group structure, then usage references. It collects every finding as an Issue in one
 * list, so a single call reports all problems at once. WouldCreateCycle builds its own index and
 * runs a breadth-first search downward from the child.
 */
using System.Globalization;
using Quaremex.Domain;
using Quaremex.Calculation.Resources;

namespace Quaremex.Calculation;

/// <summary>Проверяет целостность и полноту спецификации.</summary>
public static class BomValidator
{
    /// <summary>Возвращает список замечаний для проекта.</summary>
    public static IReadOnlyList<Issue> Validate(BomProject project)
    {
        ArgumentNullException.ThrowIfNull(project);

        var issues = new List<Issue>();
        var index = new ProjectIndex(project);

        // Blank codes are skipped, and codes are trimmed and compared ignoring case, so "A1" and "
        // a1 " count as one code.
        foreach (var duplicate in project.Items
                                         .Where(item => !string.IsNullOrWhiteSpace(item.Code))
                                         .GroupBy(item => item.Code!.Trim(), StringComparer.OrdinalIgnoreCase)
                                         .Where(group => group.Count() > 1))
        {
            // One warning is raised per duplicated code, not per item, and it points at the first
            // item of that group.
            issues.Add(new Issue(
                IssueKind.DuplicateCode,
                IssueSeverity.Warning,
                string.Format(CultureInfo.CurrentCulture, Strings.DuplicateCode,
                              duplicate.Key, duplicate.Count()),
                duplicate.Key,
                ItemId: duplicate.First().Id));
        }

        foreach (var group in project.Groups)
        {
            if (group.Members.Count == 0)
            {
                issues.Add(new Issue(IssueKind.EmptyGroup, IssueSeverity.Warning,
                                     string.Format(CultureInfo.CurrentCulture, Strings.GroupEmpty,
                                                   group.Name), group.Name));
                // An empty group gets only this warning, because the base and member checks below
                // are skipped for it.
                continue;
            }

            // A base that is not in the project at all is an error, while a base that exists but
            // is not a member is only a warning.
            if (index.FindItem(group.BaseItemId) is null)
            {
                issues.Add(new Issue(IssueKind.BaseOutsideGroup, IssueSeverity.Error,
                                     string.Format(CultureInfo.CurrentCulture, Strings.GroupWithoutBase,
                                                   group.Name), group.Name));
            }
            else if (!group.Contains(group.BaseItemId))
            {
                issues.Add(new Issue(IssueKind.BaseOutsideGroup, IssueSeverity.Warning,
                                     string.Format(CultureInfo.CurrentCulture, Strings.GroupBaseNotMember,
                                                   group.Name), group.Name));
            }

            foreach (var member in group.Members.Where(member => index.FindItem(member.ItemId) is null))
            {
                issues.Add(new Issue(IssueKind.MissingItem, IssueSeverity.Warning,
                                     string.Format(CultureInfo.CurrentCulture, Strings.GroupMissingItem,
                                                   group.Name), group.Name, member.ItemId));
            }
        }

        foreach (var usage in project.Usages)
        {
            // A usage with GroupId set is not reported for a missing item.
            if (index.FindItem(usage.ItemId) is null && usage.GroupId is null)
            {
                issues.Add(new Issue(IssueKind.MissingItem, IssueSeverity.Error,
                                     Strings.RowMissingItem, UsageId: usage.Id, ItemId: usage.ItemId));
            }

            // The parent is checked whatever GroupId is, so one usage can produce two errors.
            if (index.FindItem(usage.ParentId) is null)
            {
                issues.Add(new Issue(IssueKind.MissingItem, IssueSeverity.Error,
                                     Strings.RowMissingParent, UsageId: usage.Id, ItemId: usage.ParentId));
            }
        }

        return issues;
    }

    /// <summary>
    /// Возвращает <c>true</c>, если связь <paramref name="parentId"/> - <paramref name="childId"/>
    /// создаст цикл (то есть, child уже прямо или косвенно содержит parent).
    /// </summary>
    public static bool WouldCreateCycle(BomProject project, Guid parentId, Guid childId)
    {
        ArgumentNullException.ThrowIfNull(project);
        // A link from an item to itself is a cycle, so this returns at once without building the
        // index.
        if (parentId == childId)
        {
            return true;
        }

        var index = new ProjectIndex(project);
        var visited = new HashSet<Guid>();
        var queue = new Queue<Guid>();
        queue.Enqueue(childId);

        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            // Shared sub-assemblies and loops already in the data are visited only once, so the
            // search always ends.
            if (!visited.Add(current))
            {
                continue;
            }

            // If A contains B and B contains C, then WouldCreateCycle(project, C, A) walks A, B,
            // C, reaches the parent C and returns true.
            if (current == parentId)
            {
                return true;
            }

            foreach (var edge in index.Children(current))
            {
                queue.Enqueue(edge.ItemId);
            }
        }

        return false;
    }
}
