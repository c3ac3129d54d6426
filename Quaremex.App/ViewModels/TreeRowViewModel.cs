/*
 * Holds one row of the displayed structure tree and keeps its editable cells in step with the
 * row's usage and specified item. Update copies a BomRow into the observable properties while the
 * loading flag is set, refills the substitute choices and raises notifications for the computed
 * display properties. Every generated change handler checks that flag, so a refresh never writes
 * back into the model. Only edits made outside Update are pushed into the Usage or the specified
 * Item and reported to the owning window view model.
 */
using System.Collections.ObjectModel;
using Avalonia;
using CommunityToolkit.Mvvm.ComponentModel;
using Quaremex.Calculation;
using Quaremex.Domain;
using Quaremex.App.Resources;

namespace Quaremex.App.ViewModels;

/// <summary>
/// A displayed row. A part occurrence has its edited values as observable properties so the table
/// shows them directly and commits them back to the structure. The <em>specified</em> item is what
/// the line actually calls for; the <em>used</em> item is the person's substitute when there is one.
/// A product's root row has no usage, so it is read-only.
/// </summary>
public sealed partial class TreeRowViewModel : ObservableObject
{
    private readonly MainWindowViewModel owner;
    /// <summary>
    /// Set for the whole of Update and while a blank name is being reset, so that property-changed
    /// handlers fired by those assignments return early instead of writing back or notifying the
    /// owner.
    /// </summary>
    private bool loading;

    public TreeRowViewModel(MainWindowViewModel owner, BomRow row, TreePath path)
    {
        this.owner = owner;
        Path = path;
        Usage = row.Usage;
        // Update reads owner.Project, so owner must be assigned before this call.
        Update(row);
    }

    public TreePath Path { get; }
    public Usage? Usage { get; }

    /// <summary>The item actually used on this line, the specification's choice or a substitute.</summary>
    public Item Item { get; private set; } = null!;

    /// <summary>The item the specification names.</summary>
    public Item Specified { get; private set; } = null!;

    public ObservableCollection<Item> Variants { get; } = [];

    public ObservableCollection<string> UnitCodes { get; } = new(Units.Codes);

    public bool IsProduct => Usage is null;
    public bool CanEdit => Usage is not null;
    /// <summary>
    /// Each level indents by 16 units, so a level-3 row gets a left margin of 48.
    /// </summary>
    public Thickness Indent => new(Level * 16, 0, 0, 0);
    /// <summary>
    /// Leaf rows get a blank glyph, so the expanded state only shows on rows that have children.
    /// </summary>
    public string ExpanderGlyph => !HasChildren ? " " : IsExpanded ? "▾" : "▸";

    /// <summary>Marks a line that is a substitute or part of a loop.</summary>
    public string Marker => IsCycle ? "⟳" : IsSubstituted ? "⇄" : string.Empty;

    public void Update(BomRow row)
    {
        loading = true;
        Item = row.Item;
        Specified = row.Specified;
        Level = row.Level;
        HasChildren = row.Children.Count > 0;
        Code = row.Specified.Code;
        Name = row.Specified.Name;
        // The usage's own unit wins, and a product root without a usage falls back to the item's
        // unit.
        Unit = row.Usage?.Unit ?? row.Item.Unit;
        Quantity = row.Usage?.Quantity;
        // The usage stores scrap as a fraction and the table shows a percentage, so 0.05 is shown
        // as 5.
        ScrapPercent = row.Usage is null ? null : row.Usage.ScrapFraction * 100m;
        RoundingMultiple = row.Usage?.RoundingMultiple;
        Position = row.Usage?.Position;
        IsCycle = row.IsCycle;
        IsSubstituted = row.IsSubstituted;
        SubstitutionText = row.IsSubstituted ? row.Item.Display : string.Empty;
        RequiredText = Format(row.TotalQuantity, 3);
        QuantityExplanation = Explain(row);
        IsIncomplete = row.Incomplete.Count > 0;
        // Only columns shown in the tree get a cell, keyed by column key and formatted with that
        // column's precision; ToDictionary throws on duplicate keys.
        Cells = owner.Project.Columns.Where(column => column.ShowInTree)
            .ToDictionary(column => column.Key, column => Format(row.Value(column.Key), column.Precision));

        // The collection is cleared and refilled in place so bound controls keep the same
        // instance; root rows leave it empty.
        Variants.Clear();
        if (row.Usage is not null)
            foreach (var variant in SubstitutionResolver.Candidates(owner.Project, row.Usage))
                Variants.Add(variant);
        // This selects the candidate matching the item actually used, or null when that item is
        // not among the candidates; it is set while loading, so ChooseVariant is not called.
        SelectedVariant = Variants.FirstOrDefault(variant => variant.Id == row.Item.Id);

        // These properties are computed and have no backing field, so they are raised by hand
        // after their inputs change.
        OnPropertyChanged(nameof(Indent));
        OnPropertyChanged(nameof(ExpanderGlyph));
        OnPropertyChanged(nameof(Marker));
        OnPropertyChanged(nameof(HasVariants));
        loading = false;
    }

    /// <summary>
    /// A choice only exists when there are at least two candidates.
    /// </summary>
    public bool HasVariants => Variants.Count > 1;

    private static string Explain(BomRow row)
    {
        // Without a quantity breakdown, or on a root row, there is nothing to explain.
        if (row.Quantity is null || row.Usage is null)
            return string.Empty;
        // One text line is built per step: the per-parent amount, times the parent quantity, scrap
        // and setup only when nonzero, the unrounded result, optional rounding to a multiple or to
        // whole units, and the total with its unit.
        var quantity = row.Quantity;
        var lines = new List<string>
        {
            string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.QuantityPerParent,
                Format(quantity.PerParent, 3), Units.Shown(row.Item.Unit)),
            string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.QuantityTimesParent,
                Format(quantity.ParentQuantity, 3)),
        };
        if (quantity.ScrapFraction != 0)
            lines.Add(string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.QuantityTimesScrap,
                Format(quantity.ScrapFraction * 100m, 2)));
        if (quantity.SetupQuantity != 0)
            lines.Add(string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.QuantityPlusSetup,
                Format(quantity.SetupQuantity, 3)));
        lines.Add("= " + Format(quantity.BeforeRounding, 4));
        if (quantity.RoundingMultiple is { } multiple)
            lines.Add(string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.QuantityRoundToMultiple,
                Format(multiple, 3)));
        if (quantity.WholeUnitsOnly)
            lines.Add(Strings.QuantityRoundToWhole);
        lines.Add(string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.QuantityTotal,
            Format(quantity.Required, 3), Units.Shown(row.Item.Unit)));
        return string.Join(System.Environment.NewLine, lines);
    }
    /// <summary>
    /// Null gives an empty string. For 2.5 at precision 3, the value is rounded half away from
    /// zero, formatted in the current culture as "2.500" and trimmed to "2.5"; 4 becomes "4.000",
    /// then "4.", then "4".
    /// </summary>
    private static string Format(decimal? value, int precision)
    {
        if (value is not { } amount)
            return string.Empty;
        var text = Math.Round(amount, precision, MidpointRounding.AwayFromZero).ToString($"N{precision}",
            System.Globalization.CultureInfo.CurrentCulture);
        // Whole numbers have no fraction whose trailing zeros could be trimmed.
        return precision <= 0
            ? text
            : text.TrimEnd('0').TrimEnd(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0]);
    }

    [ObservableProperty] private int level;
    [ObservableProperty] private bool hasChildren;
    /// <summary>
    /// New rows start expanded.
    /// </summary>
    [ObservableProperty] private bool isExpanded = true;
    [ObservableProperty] private string code = string.Empty;
    [ObservableProperty] private string name = string.Empty;
    [ObservableProperty] private string unit = "шт";
    [ObservableProperty] private decimal? quantity;
    [ObservableProperty] private decimal? scrapPercent;
    [ObservableProperty] private decimal? roundingMultiple;
    [ObservableProperty] private string? position;
    [ObservableProperty] private string requiredText = string.Empty;
    [ObservableProperty] private string substitutionText = string.Empty;
    [ObservableProperty] private bool isSubstituted;
    [ObservableProperty] private bool isCycle;
    [ObservableProperty] private bool isIncomplete;
    [ObservableProperty] private string quantityExplanation = string.Empty;
    [ObservableProperty] private IReadOnlyDictionary<string, string> cells = new Dictionary<string, string>();
    [ObservableProperty] private Item? selectedVariant;

    /// <summary>
    /// The glyph refreshes on every change, but the owner only hears of expansions that happen
    /// outside Update.
    /// </summary>
    partial void OnIsExpandedChanged(bool value)
    {
        OnPropertyChanged(nameof(ExpanderGlyph));
        if (!loading) owner.SetExpanded(Path, value);
    }

    partial void OnNameChanged(string value)
    {
        if (loading)
            return;
        // A blank name is rejected by restoring the specified item's name under the loading flag,
        // so the reset does not recurse into this handler's write path.
        if (string.IsNullOrWhiteSpace(value))
        {
            loading = true;
            Name = Specified.Name;
            loading = false;
            return;
        }
        // Name edits go to the specified item, not the substitute, and are reported as a catalogue
        // change rather than a structure change.
        Specified.Name = value.Trim();
        owner.OnCatalogueChanged();
    }

    partial void OnUnitChanged(string value)
    {
        // A blank unit is ignored, so the usage keeps its previous unit even though the cell shows
        // blank.
        if (loading || Usage is null || string.IsNullOrWhiteSpace(value))
            return;
        Usage.Unit = value;
        owner.OnStructureValueChanged();
    }

    partial void OnQuantityChanged(decimal? value)
    {
        // A cleared quantity is not written to the usage.
        if (loading || Usage is null || value is null)
            return;
        Usage.Quantity = value.Value;
        owner.OnStructureValueChanged();
    }

    partial void OnScrapPercentChanged(decimal? value)
    {
        if (loading || Usage is null)
            return;
        // The percentage is converted back to a fraction, so 5 becomes 0.05; a cleared cell means
        // no scrap.
        Usage.ScrapFraction = (value ?? 0) / 100m;
        owner.OnStructureValueChanged();
    }

    partial void OnRoundingMultipleChanged(decimal? value)
    {
        if (loading || Usage is null)
            return;
        // A zero, negative or cleared multiple is stored as null, which turns rounding off.
        Usage.RoundingMultiple = value is > 0 ? value : null;
        owner.OnStructureValueChanged();
    }

    partial void OnPositionChanged(string? value)
    {
        if (loading || Usage is null)
            return;
        Usage.Position = value;
        owner.OnStructureValueChanged();
    }

    partial void OnSelectedVariantChanged(Item? value)
    {
        // Clearing the selection does nothing; a real choice is handed to the owner together with
        // this row's usage.
        if (loading || Usage is null || value is null)
            return;
        owner.ChooseVariant(Usage, value);
    }
}
