using Quaremex.Domain.Resources;

namespace Quaremex.Domain;

/// <summary>
/// Сценарий комплектации: партия изделий и действующие переключения групп замен
/// и необязательных строк состава.
/// </summary>
public sealed class Scenario
{
    /// <summary>
    /// Clone keeps this id, so ActiveScenarioId still resolves in a cloned project.
    /// </summary>
    public Guid Id { get; init; } = Guid.NewGuid();

    public string Name { get; set; } = Strings.ScenarioBase;

    public decimal Batch { get; set; } = 1;

    /// <summary>Группа замен → выбранный член.</summary>
    public Dictionary<Guid, Guid> GroupChoices { get; init; } = [];

    /// <summary>Выбор по строкам состава.</summary>
    public Dictionary<Guid, Guid> UsageChoices { get; init; } = [];

    /// <summary>
    /// Включённые необязательные строки. Отсутствующие строки выключены.
    /// </summary>
    public HashSet<Guid> EnabledOptionalUsages { get; init; } = [];

    /// <summary>
    /// The collections are copied, so editing choices in the copy leaves the original unchanged.
    /// </summary>
    public Scenario Clone() => new()
    {
        Id = Id,
        Name = Name,
        Batch = Batch,
        GroupChoices = new(GroupChoices),
        UsageChoices = new(UsageChoices),
        EnabledOptionalUsages = [.. EnabledOptionalUsages]
    };
}
