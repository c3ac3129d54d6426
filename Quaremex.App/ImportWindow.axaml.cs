using Avalonia.Controls;
using Avalonia.Interactivity;
using Quaremex.App.Services;
using Quaremex.App.ViewModels;
using Quaremex.IO.Import;

namespace Quaremex.App;

/// <summary>
/// The import wizard over <see cref="ImportWizardViewModel"/>: sheet, header row, hierarchy mode,
/// a field per column and the live preview. Import closes it with an <see cref="ImportChoice"/>,
/// Cancel (or closing the window) with null.
/// </summary>
public partial class ImportWindow : Window
{
    private readonly ImportWizardViewModel viewModel;

    /// <summary>The XAML loader wants a public parameterless constructor; the wizard then has no sheets.</summary>
    public ImportWindow() : this(string.Empty, []) { }

    public ImportWindow(string fileName, IReadOnlyList<TableSheet> sheets)
    {
        InitializeComponent();
        viewModel = new ImportWizardViewModel(fileName, sheets);
        DataContext = viewModel;
    }

    private void OnImport(object? sender, RoutedEventArgs e)
    {
        // The button is disabled without a sheet, so this only guards against a stray key press.
        if (viewModel.SelectedSheet is not { } sheet)
        {
            return;
        }

        Close(new ImportChoice(sheet, viewModel.HeaderRow, viewModel.Plan, viewModel.ColumnMappings));
    }

    private void OnCancel(object? sender, RoutedEventArgs e) => Close(null);
}
