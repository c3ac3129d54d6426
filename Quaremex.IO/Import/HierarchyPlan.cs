namespace Quaremex.IO.Import;

/// <summary>How the hierarchy of a table is read: the mode and the columns that carry it.</summary>
public sealed record HierarchyPlan(
    HierarchyMode Mode,
    int Column = -1,
    int ParentColumn = -1,
    DetectionConfidence Confidence = DetectionConfidence.None)
{
    /// <summary>
    /// Shared flat plan. Both columns stay -1, so Detect reserves none.
    /// </summary>
    public static HierarchyPlan Flat { get; } = new(HierarchyMode.Flat);
}
