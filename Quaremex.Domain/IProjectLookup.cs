namespace Quaremex.Domain;

/// <summary>Поиск предметов и групп подбора проекта по идентификатору.</summary>
public interface IProjectLookup
{
    /// <summary>
    /// Both lookups return null for an unknown identifier.
    /// </summary>
    Item? FindItem(Guid id);
    SubstitutionGroup? FindGroup(Guid id);
}
