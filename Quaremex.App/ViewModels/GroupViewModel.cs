/*
 * Edits a substitution group and its variants directly on the domain objects. Each accepted edit
 * is written into the SubstitutionGroup or GroupMember first, and then the owner is told through
 * OnGroupsChanged, or through OnBaseVariantChanged when the base changes. The loading flag holds
 * back every change handler while a constructor copies in the stored values. Reload rebuilds the
 * member rows from Group.Members, looking up each item in the project.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Quaremex.App.Resources;
using Quaremex.Domain;

namespace Quaremex.App.ViewModels;

/// <summary>
/// One substitution group with its variants.
/// </summary>
public sealed partial class GroupViewModel : ObservableObject
{
    private readonly MainWindowViewModel owner;
    private bool loading;

    [ObservableProperty]
    private SubstitutionRule rule;

    public IReadOnlyList<SubstitutionRule> Rules { get; } =
        [SubstitutionRule.Base, SubstitutionRule.MinimumPrice, SubstitutionRule.Priority];

    [ObservableProperty]
    private string name = string.Empty;

    public ObservableCollection<GroupMemberViewModel> Members { get; } = [];

    public GroupViewModel(MainWindowViewModel owner, SubstitutionGroup group)
    {
        this.owner = owner;
        Group = group;
        loading = true;
        Name = group.Name;
        Rule = group.Rule;
        loading = false;
    }

    public SubstitutionGroup Group { get; }

    /// <summary>
    /// The count comes from Group.Members, not from the Members rows, so members whose item was not
    /// found are still counted.
    /// </summary>
    public string Caption => string.Format(
        System.Globalization.CultureInfo.CurrentCulture,
        Strings.GroupCaption,
        Name,
        Group.Members.Count);

    public void Reload(BomProject project)
    {
        Members.Clear();
        // OrderBy sorts in ascending order and keeps ties stable, so priorities 2, 1, 1 list as
        // the second, then the third, then the first stored member.
        foreach (var groupMember in Group.Members.OrderBy(member => member.Priority))
        {
            var item = project.FindItem(groupMember.ItemId);
            // A member whose item id the project cannot resolve gets no row.
            if (item is not null)
            {
                Members.Add(new GroupMemberViewModel(owner, Group, groupMember, item));
            }
        }

        // Caption is not tied to Members, so it has to be raised by hand after a rebuild.
        OnPropertyChanged(nameof(Caption));
    }

    partial void OnNameChanged(string? value)
    {
        if (loading)
        {
            return;
        }

        // A null name is stored as an empty string, and a blank name is accepted as it is.
        Group.Name = value?.Trim() ?? string.Empty;
        OnPropertyChanged(nameof(Caption));
        owner.OnGroupsChanged();
    }

    partial void OnRuleChanged(SubstitutionRule value)
    {
        if (loading)
        {
            return;
        }

        Group.Rule = value;
        owner.OnGroupsChanged();
    }
}

/// <summary>
/// One variant of a group, seen from the group.
/// </summary>
public sealed partial class GroupMemberViewModel : ObservableObject
{
    private readonly MainWindowViewModel owner;
    private readonly SubstitutionGroup group;
    private readonly GroupMember member;
    private bool loading;

    public GroupMemberViewModel(
        MainWindowViewModel owner,
        SubstitutionGroup group,
        GroupMember member,
        Item item)
    {
        this.owner = owner;
        this.group = group;
        this.member = member;
        Item = item;
        loading = true;
        Factor = member.Factor;
        Priority = member.Priority;
        // Because the flag is held here, setting IsBase does not make this item the base again or
        // notify the owner.
        IsBase = group.BaseItemId == item.Id;
        loading = false;
    }

    public Item Item { get; }

    public string Display => Item.Display;

    public string PriceText => Item.Price is decimal amount
        ? amount.ToString("N2", System.Globalization.CultureInfo.CurrentCulture)
        : "—";

    [ObservableProperty]
    private decimal factor = 1;

    [ObservableProperty]
    private int priority;

    [ObservableProperty]
    private bool isBase;

    partial void OnFactorChanged(decimal value)
    {
        if (loading)
        {
            return;
        }

        // A factor of zero or below is stored as 1. For example, -2 is stored as 1 in the member,
        // while the Factor property still shows -2.
        member.Factor = value <= 0 ? 1 : value;
        owner.OnGroupsChanged();
    }

    partial void OnPriorityChanged(int value)
    {
        if (loading)
        {
            return;
        }

        member.Priority = value;
        owner.OnGroupsChanged();
    }

    /// <summary>
    /// The base cannot be cleared from here; it is chosen on another.
    /// </summary>
    partial void OnIsBaseChanged(bool value)
    {
        if (loading || !value)
        {
            return;
        }

        // Other member rows keep their IsBase value here, and only the owner is told about the new
        // base.
        group.BaseItemId = Item.Id;
        owner.OnBaseVariantChanged(group);
    }
}
