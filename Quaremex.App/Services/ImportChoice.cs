using Quaremex.IO.Import;

namespace Quaremex.App.Services;

/// <summary>
/// What <see cref="IShellServices.ShowImportWizardAsync"/> returns — the sheet, its header row, the
/// hierarchy and the column mappings chosen.
/// </summary>
public sealed record ImportChoice(
    TableSheet Sheet,
    int HeaderRow,
    HierarchyPlan Plan,
    IReadOnlyList<ColumnMapping> Mappings);
