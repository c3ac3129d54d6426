/*
 * Holds the variant picker for one substitution group, together with the cost difference of the
 * current choice. The constructor copies the variants and sets the first selection while the
 * loading flag is held. After that, each new selection is passed to the owner's ChooseForGroup for
 * that group.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Quaremex.App.Resources;
using Quaremex.Domain;

namespace Quaremex.App.ViewModels;

/// <summary>
/// A variant picker for one substitution group, with the cost difference
/// of the current choice.
/// </summary>
public sealed partial class ChoiceViewModel : ObservableObject
{
    private readonly MainWindowViewModel owner;
    private bool loading;

    public ChoiceViewModel(
        MainWindowViewModel owner,
        SubstitutionGroup group,
        IReadOnlyList<Item> variants,
        Item selected,
        decimal delta)
    {
        this.owner = owner;
        Group = group;
        foreach (var variant in variants)
        {
            Variants.Add(variant);
        }

        // The flag keeps the first selection from being reported to the owner as if the user had
        // chosen it.
        loading = true;
        Selected = selected;
        loading = false;
        Delta = delta;
    }

    public SubstitutionGroup Group { get; }

    public string Name => Group.Name;

    public ObservableCollection<Item> Variants { get; } = [];

    [ObservableProperty]
    private Item selected = null!;

    [ObservableProperty]
    private decimal delta;

    /// <summary>
    /// With en-US culture, 1200 shows as "+1,200", -50 shows as "-50", and zero shows as a dash.
    /// </summary>
    public string DeltaText => Delta > 0
        ? "+" + Delta.ToString("N0", System.Globalization.CultureInfo.CurrentCulture)
        : Delta == 0
            ? "—"
            : Delta.ToString("N0", System.Globalization.CultureInfo.CurrentCulture);

    partial void OnSelectedChanged(Item value)
    {
        if (loading || value is null)
        {
            return;
        }

        owner.ChooseForGroup(Group, value);
    }
}
