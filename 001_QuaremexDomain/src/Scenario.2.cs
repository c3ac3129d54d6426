namespace Quaremex.Domain;

/// <summary>
/// Per-scenario choices keyed by group or usage id; optional usages count only when their id is in
/// EnabledOptionalUsages.
/// </summary>
public sealed class Scenario
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public string Name { get; set; } = "Базовый";
    public decimal Batch { get; set; } = 1m;
    public Dictionary<Guid, Guid> GroupChoices { get; init; } = [];
    public Dictionary<Guid, Guid> UsageChoices { get; init; } = [];
    public HashSet<Guid> EnabledOptionalUsages { get; init; } = [];

    /// <summary>
    /// Keeps the same Id, so ActiveScenarioId on a cloned project still resolves.
    /// </summary>
    public Scenario Clone() => new()
    {
        Id = Id,
        Name = Name,
        Batch = Batch,
        GroupChoices = new Dictionary<Guid, Guid>(GroupChoices),
        UsageChoices = new Dictionary<Guid, Guid>(UsageChoices),
        EnabledOptionalUsages = [.. EnabledOptionalUsages]
    };
}
