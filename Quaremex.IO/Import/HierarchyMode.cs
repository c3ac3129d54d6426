namespace Quaremex.IO.Import;

/// <summary>How a table tells which row sits under which.</summary>
public enum HierarchyMode
{
    /// <summary>No hierarchy: every row hangs under the root.</summary>
    Flat,
    /// <summary>A column holds the level number.</summary>
    LevelColumn,
    /// <summary>A column holds outline numbering: 1, 1.1, 1.1.2.</summary>
    OutlineNumber,
    /// <summary>Leading spaces of the first cell give the depth.</summary>
    Indent,
    /// <summary>Each row names its parent's code.</summary>
    ParentChild,
}
