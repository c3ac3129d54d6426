using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Quaremex.App.Resources;
using Quaremex.Domain;

namespace Quaremex.App.ViewModels;

/// <summary>
/// One row of the catalogue. Each edit is written into the item at once.
/// </summary>
public sealed partial class CatalogueRowViewModel : ObservableObject
{
    private readonly MainWindowViewModel owner;
    private bool loading;

    public CatalogueRowViewModel(MainWindowViewModel owner, Item item, int places)
    {
        this.owner = owner;
        Item = item;
        // Hold the flag while copying from the item, so the generated change handlers neither
        // write the values back nor notify the owner.
        loading = true;
        Code = item.Code;
        Name = item.Name;
        Kind = item.Kind;
        Unit = item.Unit;
        Price = item.Price;
        TimePerUnit = item.TimePerUnit;
        Note = item.Note;
        // Places has no change handler, so it only shows how many places use the item and is
        // never written back.
        Places = places;
        loading = false;
    }

    public Item Item { get; }

    public ObservableCollection<string> UnitCodes { get; } = new(Units.Codes);

    public IReadOnlyList<ItemKind> Kinds { get; } =
        Enum.GetValues<ItemKind>();

    [ObservableProperty]
    private string code = string.Empty;

    [ObservableProperty]
    private string name = string.Empty;

    [ObservableProperty]
    private ItemKind kind;

    [ObservableProperty]
    private string unit = string.Empty;

    [ObservableProperty]
    private decimal? price;

    [ObservableProperty]
    private decimal? timePerUnit;

    [ObservableProperty]
    private string? note;

    [ObservableProperty]
    private string groupName = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PlacesText))]
    private int places;

    /// <summary>
    /// The number of places the item is used in, or a
    /// dash when it is used nowhere.
    /// </summary>
    public string PlacesText => Places != 0
        ? Places.ToString(System.Globalization.CultureInfo.CurrentCulture)
        : "—";

    /// <summary>
    /// Shows the item's current code and name again when the row no longer
    /// matches them.
    /// </summary>
    public void RefreshCodeAndName()
    {
        // Edits store trimmed text, so the row is compared trimmed; the reset runs under the flag
        // and writes nothing back.
        if (Code?.Trim() != Item.Code || Name?.Trim() != Item.Name)
        {
            loading = true;
            Code = Item.Code;
            Name = Item.Name;
            loading = false;
        }
    }

    private void RestoreName()
    {
        // The flag is put back as it was, so a restore inside the constructor keeps it held.
        var wasLoading = loading;
        loading = true;
        Name = Item.Name;
        loading = wasLoading;
    }

    /// <summary>
    /// Every edit goes through here: it is skipped while loading, otherwise it is applied and then
    /// reported to the owner.
    /// </summary>
    private void Apply(Action change)
    {
        if (loading)
        {
            return;
        }

        change();
        owner.OnCatalogueChanged();
    }

    /// <summary>
    /// A null code is stored as an empty string.
    /// </summary>
    partial void OnCodeChanged(string? value) =>
        Apply(() => Item.Code = value?.Trim() ?? string.Empty);

    partial void OnNameChanged(string? value)
    {
        // A blank name is refused, so the item always keeps its last non-blank name and the row
        // shows it again.
        if (string.IsNullOrWhiteSpace(value))
        {
            RestoreName();
            return;
        }

        Apply(() => Item.Name = value.Trim());
    }

    partial void OnKindChanged(ItemKind value) =>
        Apply(() => Item.Kind = value);

    partial void OnUnitChanged(string? value) =>
        Apply(() =>
        {
            // A blank unit leaves the item's unit as it was, though the owner is still told of a
            // change.
            if (!string.IsNullOrWhiteSpace(value))
            {
                Item.Unit = value!;
            }
        });

    partial void OnPriceChanged(decimal? value) => Apply(() => Item.Price = value);

    partial void OnTimePerUnitChanged(decimal? value) =>
        Apply(() => Item.TimePerUnit = value);

    partial void OnNoteChanged(string? value) => Apply(() => Item.Note = value);
}
