using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Quaremex.App.ViewModels;
using Quaremex.Domain;
using ColumnDefinition = Avalonia.Controls.ColumnDefinition;

namespace Quaremex.App;

public partial class MainWindow : Window, Services.IShellServices
{
    // The templates the window's lists and grids name: the variant picker of the scenario's
    // group choices, the cost lines and the notes (where-used and remarks).
    public static readonly IDataTemplate ItemPickerTemplate = new FuncDataTemplate<ChoiceViewModel>((_, _) => BuildItemPicker());
    public static readonly IDataTemplate LabelValueTemplate = new FuncDataTemplate<CostLine>((_, _) => BuildLabelValueRow());
    public static readonly IDataTemplate NoteTemplate = new FuncDataTemplate<string>((_, _) => BuildNoteLine());

    // Item picker: a stretched combo bound to the item list and the current
    // selection, each entry shown by its name.
    private static ComboBox BuildItemPicker()
    {
        var combo = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(2, 2, 2, 2),
            ItemTemplate = new FuncDataTemplate<Item>((_, _) => BuildItemPickerEntry())
        };
        // Both paths resolve against the DataContext the combo inherits, so that context must
        // expose Variants and Selected.
        combo.Bind(ItemsControl.ItemsSourceProperty, new Binding("Variants"));
        combo.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("Selected"));
        return combo;
    }

    private static Control BuildItemPickerEntry()
    {
        var text = new TextBlock();
        // Each entry's DataContext is one Item, so Name is read from that Item.
        text.Bind(TextBlock.TextProperty, new Binding("Name"));
        return text;
    }

    // One label/value row: the label takes the remaining width and wraps,
    // the value sits at its natural width to the right.
    private static Control BuildLabelValueRow()
    {
        // The star column gives the label a bounded width. Without it the label would never wrap.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Auto)
            },
            Margin = new Thickness(0, 0, 0, 4)
        };

        var label = new TextBlock { TextWrapping = TextWrapping.Wrap };
        Grid.SetColumn(label, 0);
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        grid.Children.Add(label);

        var value = new TextBlock { Margin = new Thickness(10, 0, 0, 0) };
        Grid.SetColumn(value, 1);
        value.Bind(TextBlock.TextProperty, new Binding("Value"));
        grid.Children.Add(value);

        return grid;
    }

    // A small wrapped line showing the bound text as it is.
    private static Control BuildNoteLine()
    {
        var text = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 11
        };
        // An empty binding path binds the TextBlock to its whole DataContext, so each note item is
        // shown as the item itself rather than as one of its properties.
        text.Bind(TextBlock.TextProperty, new Binding());
        return text;
    }
}
