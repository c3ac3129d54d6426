namespace Quaremex.Calculation;

/// <summary>Замечание по спецификации.</summary>
public sealed record Issue(
    IssueKind Kind,
    IssueSeverity Severity,
    string Message,
    string? Subject = null,
    Guid? ItemId = null,
    Guid? UsageId = null);
