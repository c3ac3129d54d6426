using System.Globalization;

using CommunityToolkit.Mvvm.ComponentModel;

using Quaremex.App.Resources;
using Quaremex.IO.Import;

namespace Quaremex.App.ViewModels;

/// <summary>
/// Egy mapping-sor: forrás oszlop + a hozzá rendelt mező. A <see cref="Header"/>
/// csak megjelenítésre van, a <see cref="MappingRowViewModel.Field"/> viszont
/// <em>szerkeszthető</em> — a felhasználó felülírhatja az automatikus párosítást.
/// </summary>
public sealed partial class MappingRowViewModel : ObservableObject
{
    private readonly ImportWizardViewModel owner;

    public MappingRowViewModel(ImportWizardViewModel owner, int index, string header, ImportField field)
    {
        this.owner = owner;
        Index = index;
        // A blank header is shown as a numbered column label counting from 1, while Index stays
        // zero-based.
        Header = string.IsNullOrWhiteSpace(header) ? string.Format(CultureInfo.CurrentCulture, Strings.ImportColumnNumber, index + 1) : header;
        // Assigning the backing field skips OnFieldChanged, so building rows during the owner's
        // reload does not refresh the preview once per row.
        this.field = field;
    }

    /// <summary>A forrás oszlop sorszáma a <em>nyers</em> táblában.</summary>
    public int Index { get; }

    /// <summary>Az oszlop fejléce megjelenítésre.</summary>
    public string Header { get; }

    /// <summary>
    /// A hozzárendelt mező — kezdetben az automatikus párosítás eredménye, de a
    /// felhasználó bármikor átállíthatja.
    /// </summary>
    [ObservableProperty]
    private ImportField field;

    /// <summary>Szerkeszthető mezők: mindegyik — a felhasználó szabadon „Ne importáljon"-ra állíthatja.</summary>
    public IReadOnlyList<ImportField> Fields { get; } = Enum.GetValues<ImportField>();

    /// <summary>
    /// Every user change to the field rebuilds the preview right away.
    /// </summary>
    partial void OnFieldChanged(ImportField value) => owner.Refresh();
}
