using Quaremex.Domain;

namespace Quaremex.Calculation;

/// <summary>
/// Substitution resolution rule. Sits as a layer above <see cref="BomCalculator"/> — doesn't modify it.
///
/// Rule order: <br/>
/// 1. choice set for this usage in the scenario;<br/>
/// 2. choice set for the group;<br/>
/// 3. by group rule against alternatives;<br/>
/// 4. base item;<br/>
/// 5. specified item (outside of a group or via a local substitution).
/// </summary>
public static class SubstitutionResolver
{
    /// <summary>
    /// Determines, for a usage in a scenario, the specified item, effective item and
    /// conversion factor; <paramref name="scenario"/> doesn't affect the net mass nor the unit of measure.
    /// </summary>
    public static Resolution Resolve(IProjectLookup project, Usage usage, Scenario scenario)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(usage);
        ArgumentNullException.ThrowIfNull(scenario);

        // Steps 2–4 use the usage's own group id or else the group of its item. A group id with no
        // matching group leaves the group null.
        var group = (usage.GroupId ?? project.FindItem(usage.ItemId)?.GroupId) is { } groupId ? project.FindGroup(groupId) : null;
        // With an explicit group id on the usage, the specified item is the group's base item,
        // falling back to the usage's item. Otherwise it is the usage's item.
        var specified = SpecifiedItem(project, usage, group)
                        ?? throw new InvalidOperationException(
                            $"Вхождение ссылается на несуществующую позицию {usage.ItemId}.");

        // 1 — variant selection for this specific usage.
        if (scenario.UsageChoices.TryGetValue(usage.Id, out var usageChoice))
        {
            // A choice that is not a group member, a local substitute or the usage's own item is
            // ignored, and the lookup moves on to the group choice.
            var chosen = Candidate(project, usage, group, usageChoice);
            if (chosen is not null)
                return Build(specified, chosen, group, SubstitutionOrigin.UsageChoice);
        }

        // With no group, steps 2–4 are skipped and the specified item is used with factor 1.
        if (group is not null)
        {
            // 2 — the group as a whole.
            if (scenario.GroupChoices.TryGetValue(group.Id, out var groupChoice)
                && group.Contains(groupChoice)
                && project.FindItem(groupChoice) is { } chosenInGroup)
                return Build(specified, chosenInGroup, group, SubstitutionOrigin.GroupChoice);

            // This is null for an unknown rule, when no member resolves to an item, or, under
            // minimum cost, when no member has a price. Resolution then falls to the base item.
            if (ByRule(project, group) is { } byRule)
                return Build(specified, byRule, group, SubstitutionOrigin.GroupRule);

            if (project.FindItem(group.BaseItemId) is { } baseItem)
                return Build(specified, baseItem, group, SubstitutionOrigin.GroupBase);
        }

        // 5 — no group: the specified item itself.
        return new Resolution(specified, specified, 1m, SubstitutionOrigin.AsSpecified, group);
    }

    /// <summary>Candidate pool to be displayed in the UI (group + local + specified item).</summary>
    public static IReadOnlyList<Item> Candidates(IProjectLookup project, Usage usage)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(usage);

        var group = (usage.GroupId ?? project.FindItem(usage.ItemId)?.GroupId) is { } groupId ? project.FindGroup(groupId) : null;
        var candidates = new List<Item>();
        if (group is not null)
        {
            var specified = SpecifiedItem(project, usage, group);
            // When the specified item is a non-base member, other members with two-way direction
            // are left out.
            foreach (var member in group.Members.OrderBy(member => member.Priority))
                if (member.Direction == SubstitutionDirection.Both
                    && specified is not null
                    && specified.Id != group.BaseItemId
                    && member.ItemId != specified.Id) continue;
                else if (project.FindItem(member.ItemId) is { } item) candidates.Add(item);
        }

        // Local substitutes are appended after group members, skipping any already listed.
        foreach (var local in usage.LocalSubstitutes)
            if (project.FindItem(local) is { } item && candidates.All(existing => existing.Id != item.Id))
                candidates.Add(item);
        // The usage's own item always comes first and appears only once.
        if (project.FindItem(usage.ItemId) is { } own)
        {
            candidates.RemoveAll(existing => existing.Id == own.Id);
            candidates.Insert(0, own);
        }
        return candidates;
    }

    private static Item? SpecifiedItem(IProjectLookup project, Usage usage, SubstitutionGroup? group)
        => usage.GroupId is null || group is null
            ? project.FindItem(usage.ItemId)
            : project.FindItem(group.BaseItemId) ?? project.FindItem(usage.ItemId);

    private static Item? Candidate(IProjectLookup project, Usage usage, SubstitutionGroup? group, Guid id)
        => group?.Contains(id) is true || usage.LocalSubstitutes.Contains(id) || usage.ItemId == id
            ? project.FindItem(id)
            : null;

    private static Item? ByRule(IProjectLookup project, SubstitutionGroup group)
    {
        var members = group.Members.Select(m => (Member: m, Item: project.FindItem(m.ItemId))).Where(pair => pair.Item is not null).ToList();
        if (members.Count == 0) return null;

        return group.Rule switch
        {
            SubstitutionRule.MinimumPrice => members
                .Where(pair => pair.Item!.Price is not null)
                .OrderBy(pair => pair.Item!.Price!.Value * pair.Member.Factor)
                .ThenBy(pair => pair.Member.Priority)
                .Select(pair => pair.Item)
                .FirstOrDefault(),

            SubstitutionRule.Priority => members
                .OrderBy(pair => pair.Member.Priority)
                .Select(pair => pair.Item)
                .FirstOrDefault(),

            _ => null
        };
    }

    private static Resolution Build(Item specified, Item effective, SubstitutionGroup? group, SubstitutionOrigin origin)
    {
        // Items outside the group count with factor 1.
        var specifiedFactor = group?.Find(specified.Id)?.Factor ?? 1m;
        var effectiveFactor = group?.Find(effective.Id)?.Factor ?? 1m;
        // The ratio is the effective factor over the specified factor, e.g. 3 / 2 = 1.5. A zero
        // specified factor yields the effective factor to avoid dividing by zero.
        var ratio = specifiedFactor == 0m ? effectiveFactor : effectiveFactor / specifiedFactor;
        return new Resolution(specified, effective, ratio, origin, group);
    }
}
