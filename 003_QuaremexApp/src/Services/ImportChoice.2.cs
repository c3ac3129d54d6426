using Quaremex.IO.Import;

namespace Quaremex.App.Services;

/// <summary>The sheet to come from and what to make of it when it arrives.</summary>
public sealed record ImportChoice(
    TableSheet Sheet,
    int HeaderRow,
    HierarchyPlan Plan,
    IReadOnlyList<ColumnMapping> Mappings);
