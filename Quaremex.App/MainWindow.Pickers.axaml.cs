/*
 * Builds the window's pickers and cell controls in code. Each builder returns a new control whose
 * properties are bound by name to the DataContext it inherits. Each combo box binds its item list
 * and its selection as a pair, and most also get a recycling item template from another builder
 * here. The row-action control binds to the row item itself and reaches its commands on the
 * enclosing window's DataContext.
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
using Quaremex.App.Services;
using Quaremex.Domain;

namespace Quaremex.App;

public partial class MainWindow : Window, IShellServices
{
    private static Control BuildSectionPicker()
    {
        var picker = new ComboBox();
        picker.Bind(ItemsControl.ItemsSourceProperty, new Binding("Sections"));
        picker.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedSection"));
        // The picker is shown only while the bound HasProject value is true.
        picker.Bind(Visual.IsVisibleProperty, new Binding("HasProject"));
        picker.HorizontalAlignment = HorizontalAlignment.Left;
        picker.Margin = new Thickness(2, 2, 2, 2);
        // The template applies to Item entries. Recycling is fine here because the TextBlock's
        // Name binding re-reads from whichever item becomes its DataContext.
        picker.ItemTemplate = new FuncDataTemplate<Item>((_, _) => BuildItemName(), supportsRecycling: true);
        return picker;
    }

    private static Control BuildItemName()
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("Name"));
        return text;
    }

    private static Control BuildKindPicker()
    {
        var picker = new ComboBox();
        picker.Bind(ItemsControl.ItemsSourceProperty, new Binding("ItemKinds"));
        picker.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedKind"));
        picker.HorizontalAlignment = HorizontalAlignment.Left;
        picker.Margin = new Thickness(2, 2, 2, 2);
        picker.ItemTemplate = new FuncDataTemplate<ItemKind>((_, _) => BuildKindName(), supportsRecycling: true);
        return picker;
    }

    private static Control BuildKindName()
    {
        var text = new TextBlock();
        // A Binding with no path passes the whole ItemKind to the converter, which produces the
        // displayed text.
        text.Bind(TextBlock.TextProperty, new Binding { Converter = ItemKindConverter.Instance });
        text.TextTrimming = TextTrimming.CharacterEllipsis;
        return text;
    }

    private static Control BuildOptionPicker()
    {
        // With no ItemTemplate set, options are rendered by the ComboBox's default presentation.
        var picker = new ComboBox();
        picker.Bind(ItemsControl.ItemsSourceProperty, new Binding("Options"));
        picker.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedOption"));
        picker.HorizontalAlignment = HorizontalAlignment.Left;
        picker.Margin = new Thickness(2, 2, 2, 2);
        return picker;
    }

    private static Control BuildRowActions()
    {
        var actions = new RowActions();
        // An empty Binding targets the DataContext itself, so the control receives the row's item.
        actions.Bind(RowActions.ItemProperty, new Binding());
        actions.DuplicateLabel = "Дублировать позицию без состава";
        actions.DeleteLabel = "Удалить позицию";
        // The row's DataContext is the item, so the commands must come from the window rather than
        // the row.
        actions.Bind(RowActions.DuplicateCommandProperty, WindowCommand("DuplicateTemplateItemCommand"));
        actions.Bind(RowActions.DeleteCommandProperty, WindowCommand("DeleteTemplateItemCommand"));
        return actions;
    }

    /// <summary>
    /// The relative source resolves to the nearest Window control, not its view model, so the path
    /// is prefixed with DataContext. For example, "DeleteTemplateItemCommand" becomes
    /// "DataContext.DeleteTemplateItemCommand".
    /// </summary>
    private static Binding WindowCommand(string name) =>
        new($"DataContext.{name}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
        };

    private static Control BuildLabelText()
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("Label"));
        return text;
    }

    private static Control BuildCurrentText()
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("Current"));
        return text;
    }

    private static Control BuildTemplatePicker()
    {
        var picker = new ComboBox();
        picker.Bind(ItemsControl.ItemsSourceProperty, new Binding("Templates"));
        picker.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedTemplate"));
        picker.HorizontalAlignment = HorizontalAlignment.Left;
        picker.Margin = new Thickness(2, 2, 2, 2);
        // This follows the section picker's pattern, but it uses a separate name builder for the
        // Item entries.
        picker.ItemTemplate = new FuncDataTemplate<Item>((_, _) => BuildTemplateItemName(), supportsRecycling: true);
        return picker;
    }
}
