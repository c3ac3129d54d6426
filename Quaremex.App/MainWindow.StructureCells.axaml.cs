/*
 * Builds the cell templates for structure rows in code: a tree row with disclosure toggle, an
 * in-place name editor, per-row duplicate and delete actions, and a read-only unit cell with a
 * matching unit picker. Every control binds by property path to the row item it is shown for, so
 * that item must expose the names used here. The action buttons are the exception: their commands
 * come from the enclosing window's view model. The unit cell and picker pass values through the
 * same converter, so a code reads the same in both.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using TalneTra.UI.Controls;
using Quaremex.App.Converters;
using Quaremex.App.Resources;
using Quaremex.App.Services;

namespace Quaremex.App;

public partial class MainWindow : Window, IShellServices
{
    // ── Row templates ─────────────────────────────────────────

    /// <summary>
    /// Tree row: indented disclosure toggle, accent-coloured icon
    /// and the node name.
    /// </summary>
    public static readonly IDataTemplate TreeNodeTemplate = new FuncDataTemplate<object>((_, _) =>
    {
        var row = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 2,
        };
        // The row item's Indent value becomes the row's margin, which is how nesting depth shows
        // on screen.
        row.Bind(Layoutable.MarginProperty, new Binding("Indent"));

        var disclosure = new ToggleButton
        {
            Padding = new Thickness(4, 0, 4, 0),
            MinWidth = 20,
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
        };
        // IsChecked binds two-way by default, so clicking the toggle writes IsExpanded back to the
        // row item as well as reflecting it.
        disclosure.Bind(ToggleButton.IsCheckedProperty, new Binding("IsExpanded"));
        // A hidden toggle takes no layout space, so a leaf row's icon starts where the toggle
        // would otherwise sit.
        disclosure.Bind(Visual.IsVisibleProperty, new Binding("HasChildren"));
        disclosure.Bind(ContentControl.ContentProperty, new Binding("ExpanderGlyph"));
        disclosure.Classes.Add("treeDisclosure");
        row.Children.Add(disclosure);

        var icon = new TextBlock
        {
            Width = 16,
            VerticalAlignment = VerticalAlignment.Center,
        };
        icon.Bind(TextBlock.TextProperty, new Binding("Marker"));
        // The resource observable keeps following UiAccentBrush, so the icon recolours if that
        // resource changes instead of keeping the value read at creation.
        icon.Bind(TextBlock.ForegroundProperty, icon.GetResourceObservable("UiAccentBrush"));
        row.Children.Add(icon);

        var name = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
        };
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        row.Children.Add(name);

        return row;
    });

    /// <summary>
    /// In-place name editor; commits when the box loses focus.
    /// </summary>
    public static readonly IDataTemplate NameEditTemplate = new FuncDataTemplate<object>((_, _) =>
    {
        var box = new TextBox();
        // With LostFocus, Name is written back once when editing ends rather than on every
        // keystroke.
        box.Bind(TextBox.TextProperty, new Binding("Name")
        {
            UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
        });
        // The whole name is selected when editing begins, so typing replaces it.
        box.GotFocus += (_, _) => box.SelectAll();
        return box;
    });

    /// <summary>
    /// Duplicate / delete actions for a usage row, wired to the
    /// window's view-model commands.
    /// </summary>
    public static readonly IDataTemplate UsageActionsTemplate = new FuncDataTemplate<object>((_, _) =>
    {
        var actions = new RowActions
        {
            DuplicateLabel = Strings.DuplicateUsage,
            DeleteLabel = Strings.DeleteUsage,
        };
        actions.Bind(Visual.IsVisibleProperty, new Binding("CanEdit"));
        // An empty path binds the row item itself, handing the commands the row they act on.
        actions.Bind(RowActions.ItemProperty, new Binding());
        // The row's own DataContext is the row item, so the command is looked up on the nearest
        // Window's DataContext instead.
        actions.Bind(RowActions.DuplicateCommandProperty, new Binding("DataContext.DuplicateStructureRowCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) },
        });
        actions.Bind(RowActions.DeleteCommandProperty, new Binding("DataContext.DeleteStructureRowCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) },
        });
        return actions;
    });

    /// <summary>
    /// Read-only unit display.
    /// </summary>
    public static readonly IDataTemplate UnitTemplate = new FuncDataTemplate<object>((_, _) =>
    {
        var text = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 8, 0),
        };
        // The row stores a unit code, and the converter turns it into the text shown.
        text.Bind(TextBlock.TextProperty, new Binding("Unit")
        {
            Converter = UnitConverter.Instance,
        });
        return text;
    });

    /// <summary>
    /// Unit picker; each entry is shown through the unit converter.
    /// </summary>
    public static readonly IDataTemplate UnitEditTemplate = new FuncDataTemplate<object>((_, _) =>
    {
        var combo = new ComboBox();
        // Each row supplies its own list of allowed unit codes.
        combo.Bind(ItemsControl.ItemsSourceProperty, new Binding("UnitCodes"));
        // The selection shows only when Unit equals one of the UnitCodes entries.
        combo.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("Unit"));
        combo.ItemTemplate = new FuncDataTemplate<string>((_, _) =>
        {
            var entry = new TextBlock();
            // With no path, each string entry itself is converted, matching the read-only unit
            // cell's text.
            entry.Bind(TextBlock.TextProperty, new Binding
            {
                Converter = UnitConverter.Instance,
            });
            return entry;
        });
        return combo;
    });
}
