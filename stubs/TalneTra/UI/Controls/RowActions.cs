// Stand-in for the maker's TalneTra library: only the members Quaremex calls.
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

namespace TalneTra.UI.Controls;

/// <summary>Two small buttons on a row: duplicate and delete, each running its command with Item.</summary>
public class RowActions : UserControl
{
    public static readonly StyledProperty<object?> ItemProperty =
        AvaloniaProperty.Register<RowActions, object?>(nameof(Item));

    public static readonly StyledProperty<string?> DuplicateLabelProperty =
        AvaloniaProperty.Register<RowActions, string?>(nameof(DuplicateLabel));

    public static readonly StyledProperty<string?> DeleteLabelProperty =
        AvaloniaProperty.Register<RowActions, string?>(nameof(DeleteLabel));

    public static readonly StyledProperty<ICommand?> DuplicateCommandProperty =
        AvaloniaProperty.Register<RowActions, ICommand?>(nameof(DuplicateCommand));

    public static readonly StyledProperty<ICommand?> DeleteCommandProperty =
        AvaloniaProperty.Register<RowActions, ICommand?>(nameof(DeleteCommand));

    private readonly Button duplicate = new() { Content = "⊕", Padding = new Thickness(6, 0) };
    private readonly Button delete = new() { Content = "✕", Padding = new Thickness(6, 0) };

    public RowActions()
    {
        Content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4, Children = { duplicate, delete } };
    }

    public object? Item { get => GetValue(ItemProperty); set => SetValue(ItemProperty, value); }
    public string? DuplicateLabel { get => GetValue(DuplicateLabelProperty); set => SetValue(DuplicateLabelProperty, value); }
    public string? DeleteLabel { get => GetValue(DeleteLabelProperty); set => SetValue(DeleteLabelProperty, value); }
    public ICommand? DuplicateCommand { get => GetValue(DuplicateCommandProperty); set => SetValue(DuplicateCommandProperty, value); }
    public ICommand? DeleteCommand { get => GetValue(DeleteCommandProperty); set => SetValue(DeleteCommandProperty, value); }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);
        if (change.Property == ItemProperty)
        {
            duplicate.CommandParameter = Item;
            delete.CommandParameter = Item;
        }
        else if (change.Property == DuplicateLabelProperty) ToolTip.SetTip(duplicate, DuplicateLabel);
        else if (change.Property == DeleteLabelProperty) ToolTip.SetTip(delete, DeleteLabel);
        else if (change.Property == DuplicateCommandProperty) duplicate.Command = DuplicateCommand;
        else if (change.Property == DeleteCommandProperty) delete.Command = DeleteCommand;
    }
}
