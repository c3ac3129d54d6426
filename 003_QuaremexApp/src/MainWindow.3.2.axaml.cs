using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using Quaremex.App.Services;

namespace Quaremex.App;

public partial class MainWindow : Window, IShellServices
{
    private static readonly FuncDataTemplate<object> TextLineTemplate = new((_, _) => new TextBlock
    {
        [!TextBlock.TextProperty] = new Binding("Text"),
    });

    /// <summary>
    /// The label column takes the leftover width and wraps, while the Auto value column keeps its
    /// natural width on the right.
    /// </summary>
    private static readonly FuncDataTemplate<object> LabelValueRowTemplate = new((_, _) => new Grid
    {
        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
        Margin = new Thickness(0, 0, 0, 4),
        Children =
        {
            new TextBlock
            {
                [Grid.ColumnProperty] = 0,
                [!TextBlock.TextProperty] = new Binding("Label"),
                TextWrapping = TextWrapping.Wrap,
            },
            new TextBlock
            {
                [Grid.ColumnProperty] = 1,
                [!TextBlock.TextProperty] = new Binding("Value"),
                Margin = new Thickness(10, 0, 0, 0),
            },
        },
    });

    /// <summary>
    /// An empty binding path binds to the item itself, so the note shows the item's string form.
    /// </summary>
    private static readonly FuncDataTemplate<object> NoteTemplate = new((_, _) => new TextBlock
    {
        [!TextBlock.TextProperty] = new Binding(),
        TextWrapping = TextWrapping.Wrap,
        FontSize = 11,
    });
}
