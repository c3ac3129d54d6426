/*
 * Builds the cell templates for the structure grid in code. Each template ignores its arguments,
 * creates fresh controls and binds them by property name to the row in the cell's data context.
 * Display cells (tree node, value) are paired with edit cells (name text box, value combo box).
 * Row actions bind their commands to the enclosing window's DataContext instead of the row.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using TalneTra.UI.Controls;
using Quaremex.App.Services;

namespace Quaremex.App
{
    /// <summary>
    /// Главное окно приложения.
    /// </summary>
    public partial class MainWindow : Window, IShellServices
    {
        /// <summary>Ячейка дерева: кнопка раскрытия узла, значок и имя.</summary>
        internal static readonly IDataTemplate TreeNodeCellTemplate = new FuncDataTemplate<object>((_, _) =>
        {
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
            };
            // The whole panel's margin comes from the row's Indent, so nesting depth shifts the
            // disclosure button, icon and name together.
            panel.Bind(Layoutable.MarginProperty, new Binding("Indent"));
            panel.Spacing = 2;

            var disclosure = new ToggleButton();
            // IsChecked binds two-way by default, so clicking the button writes the new state back
            // to the row's IsExpanded.
            disclosure.Bind(ToggleButton.IsCheckedProperty, new Binding("IsExpanded"));
            // Leaf rows hide the button, and a hidden control takes no layout space, so a leaf's
            // icon sits where the button would be.
            disclosure.Bind(Visual.IsVisibleProperty, new Binding("HasChildren"));
            // The glyph text comes from the row, so the row decides what the button shows for each
            // expansion state.
            disclosure.Bind(ContentControl.ContentProperty, new Binding("ExpanderGlyph"));
            disclosure.Padding = new Thickness(4, 0, 4, 0);
            disclosure.MinWidth = 20;
            disclosure.Background = Brushes.Transparent;
            disclosure.BorderThickness = new Thickness(0);
            // The class name lets styles target these buttons without affecting other toggle
            // buttons.
            disclosure.Classes.Add("treeDisclosure");
            panel.Children.Add(disclosure);

            var icon = new TextBlock();
            icon.Bind(TextBlock.TextProperty, new Binding("KindIcon"));
            icon.Width = 16;
            icon.VerticalAlignment = VerticalAlignment.Center;
            // The colour is bound to the resource rather than read once, so it follows later
            // changes to UiAccentBrush.
            icon.Bind(TextBlock.ForegroundProperty, icon.GetResourceObservable("UiAccentBrush"));
            panel.Children.Add(icon);

            var name = new TextBlock();
            name.Bind(TextBlock.TextProperty, new Binding("Name"));
            name.VerticalAlignment = VerticalAlignment.Center;
            panel.Children.Add(name);

            return panel;
        });

        /// <summary>Редактирование имени: значение принимается при потере фокуса.</summary>
        internal static readonly IDataTemplate NameCellEditTemplate = new FuncDataTemplate<object>((_, _) =>
        {
            var editor = new TextBox();
            // Text binds two-way, and with LostFocus the row's Name changes once, when the editor
            // loses focus, not on every keystroke.
            editor.Bind(TextBox.TextProperty, new Binding("Name")
            {
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
            });
            return editor;
        });

        /// <summary>Действия над вхождением: дублирование и удаление.</summary>
        internal static readonly IDataTemplate RowActionsTemplate = new FuncDataTemplate<object>((_, _) =>
        {
            var actions = new RowActions();
            // Only occurrence rows show the actions; the empty binding hands the control the row
            // object itself.
            actions.Bind(Visual.IsVisibleProperty, new Binding("IsOccurrence"));
            actions.Bind(RowActions.ItemProperty, new Binding());
            actions.DuplicateLabel = "Дублировать вхождение вместе с параметрами";
            actions.DeleteLabel = "Удалить вхождение";
            // The command is looked up on the nearest Window's DataContext, so every row uses the
            // same window-level command.
            actions.Bind(RowActions.DuplicateCommandProperty, new Binding("DataContext.DuplicateOccurrenceCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) },
            });
            actions.Bind(RowActions.DeleteCommandProperty, new Binding("DataContext.DeleteOccurrenceCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) },
            });
            return actions;
        });

        /// <summary>Отображение значения параметра.</summary>
        internal static readonly IDataTemplate ValueCellTemplate = new FuncDataTemplate<object>((_, _) =>
        {
            var value = new TextBlock();
            value.Bind(TextBlock.TextProperty, new Binding("Value"));
            value.VerticalAlignment = VerticalAlignment.Center;
            value.Margin = new Thickness(8, 0, 8, 0);
            return value;
        });

        /// <summary>Выбор значения параметра из списка допустимых.</summary>
        internal static readonly IDataTemplate ValueEditTemplate = new FuncDataTemplate<object>((_, _) =>
        {
            var picker = new ComboBox();
            // Options supplies the allowed values; SelectedItem binds two-way, so picking an entry
            // writes it back to Value, and a Value that is not among Options shows no selection.
            picker.Bind(ItemsControl.ItemsSourceProperty, new Binding("Options"));
            picker.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("Value"));
            return picker;
        });
    }
}
