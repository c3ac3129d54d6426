namespace Quaremex.Calculation;

/// <summary>What a calculation problem is about.</summary>
public enum IssueKind
{
    /// <summary>An assembly contains itself.</summary>
    Cycle = 0,

    /// <summary>The expanded structure is deeper than any real product is expected to be.</summary>
    DepthExceeded = 1,

    /// <summary>More than one line stands for the same element in the same place.</summary>
    DuplicateLine = 2,

    /// <summary>A value has not been filled in.</summary>
    MissingValue = 3,

    /// <summary>A line is in a unit that does not convert to the unit of its item.</summary>
    UnitMismatch = 4,

    /// <summary>A group has no members.</summary>
    EmptyGroup = 5,

    /// <summary>The base of a group is not one of its members.</summary>
    BaseOutsideGroup = 6,

    /// <summary>A line or a group names an element that is not in the project.</summary>
    MissingItem = 7,

    /// <summary>A column's formula does not parse, or it refers to itself.</summary>
    BrokenFormula = 8,

    /// <summary>Two elements share a code.</summary>
    DuplicateCode = 9,
}

/// <summary>How serious a problem is.</summary>
public enum IssueSeverity
{
    /// <summary>Worth showing, but the calculation has carried on over it.</summary>
    Warning = 0,

    /// <summary>The structure is not usable as it stands.</summary>
    Error = 1,
}

/// <summary>Why a line stands for a particular element.</summary>
public enum SubstitutionOrigin
{
    /// <summary>Named directly at the line.</summary>
    AsSpecified = 0,

    /// <summary>Chosen for the line by the person who put the product together.</summary>
    UsageChoice = 1,

    /// <summary>Chosen for the whole group in the scenario.</summary>
    GroupChoice = 2,

    /// <summary>Set by a rule of the group.</summary>
    GroupRule = 3,

    /// <summary>The base the group currently falls back on.</summary>
    GroupBase = 4,
}
