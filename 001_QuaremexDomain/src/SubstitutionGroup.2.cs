namespace Quaremex.Domain;

/// <summary>
/// Factor defaults to 1, meaning one unit of this member replaces one unit of the base.
/// </summary>
public sealed class GroupMember
{
    public required Guid ItemId { get; set; }
    public decimal Factor { get; set; } = 1m;
    public int Priority { get; set; }
    public SubstitutionDirection Direction { get; set; }
    public string? Note { get; set; }

    public GroupMember Clone() => new()
    {
        ItemId = ItemId,
        Factor = Factor,
        Priority = Priority,
        Direction = Direction,
        Note = Note
    };
}

/// <summary>
/// Interchangeable items; Rule decides which member is used unless a scenario picks one.
/// </summary>
public sealed class SubstitutionGroup
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public Guid BaseItemId { get; set; }
    public SubstitutionRule Rule { get; set; }
    public List<GroupMember> Members { get; init; } = [];
    public string? Note { get; set; }

    /// <summary>
    /// The first member matching the id wins if an item was added twice.
    /// </summary>
    public GroupMember? Find(Guid itemId) => Members.FirstOrDefault(member => member.ItemId == itemId);
    public bool Contains(Guid itemId) => Find(itemId) is not null;

    public SubstitutionGroup Clone() => new()
    {
        Id = Id,
        Name = Name,
        BaseItemId = BaseItemId,
        Rule = Rule,
        Note = Note,
        Members = Members.Select(member => member.Clone()).ToList()
    };
}
