namespace Quaremex.IO.Import;

/// <summary>How sure a detector is of its guess; higher values win.</summary>
public enum DetectionConfidence
{
    None,
    Low,
    Medium,
    High,
}
