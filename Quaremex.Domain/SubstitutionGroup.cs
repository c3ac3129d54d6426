/*
 * Holds a base item's substitution group and its members, with lookup and copying. Contains
 * answers through Find, which scans Members in order. Clone copies every member through
 * GroupMember.Clone, so a copied group shares no member objects with its source.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quaremex.Domain;

/// <summary>One item of a substitution group, and how it stands in for the group's base item.</summary>
public sealed class GroupMember
{
    public required Guid ItemId { get; set; }

    /// <summary>
    /// Starts at 1, so a member created without setting a factor keeps a factor of one.
    /// </summary>
    public decimal Factor { get; set; } = 1m;

    public int Priority { get; set; }

    public SubstitutionDirection Direction { get; set; }

    public string? Note { get; set; }

    public GroupMember Clone()
        => new()
        {
            ItemId = ItemId,
            Factor = Factor,
            Priority = Priority,
            Direction = Direction,
            Note = Note,
        };
}

/// <summary>Items that may stand in for a base item, under a rule.</summary>
public sealed class SubstitutionGroup
{
    public Guid Id { get; init; } = Guid.NewGuid();

    public string Name { get; set; } = string.Empty;

    public Guid BaseItemId { get; set; }

    public SubstitutionRule Rule { get; set; }

    public string? Note { get; set; }

    public List<GroupMember> Members { get; init; } = new();

    /// <summary>
    /// Returns the first member in list order with this item, or null when there is none, so a
    /// second entry for the same item is never returned.
    /// </summary>
    public GroupMember? Find(Guid itemId) => Members.FirstOrDefault(member => member.ItemId == itemId);

    public bool Contains(Guid itemId) => Find(itemId) is not null;

    /// <summary>
    /// Keeps the same Id, so the copy is the same group rather than a new one.
    /// </summary>
    public SubstitutionGroup Clone()
        => new()
        {
            Id = Id,
            Name = Name,
            BaseItemId = BaseItemId,
            Rule = Rule,
            Note = Note,
            Members = Members.Select(member => member.Clone()).ToList(),
        };
}
