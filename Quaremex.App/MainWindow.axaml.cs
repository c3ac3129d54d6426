/*
 * Connects the shell to MainWindowViewModel. It builds the language menu, creates the view model
 * with itself as the IShellServices implementation, and keeps the tree grid's value columns in
 * step with the project's column list. It also routes right-clicks and keyboard shortcuts to row
 * selection and view-model commands. The constructor order matters: XAML must be loaded before any
 * control lookup, and the view model must exist before RebuildValueColumns reads its project.
 */
using System.Collections.Specialized;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Quaremex.App.Resources;
using Quaremex.App.Services;
using Quaremex.App.ViewModels;
using Quaremex.IO.Import;
using Quaremex.IO.Projects;
using TalneTra;
using TalneTra.Platform.Updates;
using TalneTra.UI.Controls;

namespace Quaremex.App;

/// <summary>The main Avalonia window: the boundary between the shell's main window and the application ViewModel.</summary>
public partial class MainWindow : Window, IShellServices
{
    private readonly MainWindowViewModel viewModel;

    /// <summary>Avalonia instantiates windows from XAML and offers no seam for a session, so this is the entry point.</summary>
    public MainWindow() : this(SessionStore.Default, checkForUpdates: true) { }

    internal MainWindow(SessionStore session, bool checkForUpdates)
    {
        // Must run first, because AddLanguageMenu and RebuildValueColumns find controls by name,
        // and those exist only once the XAML is loaded.
        InitializeComponent();
        AddLanguageMenu(session.Directory);
        viewModel = new MainWindowViewModel(this, session);
        DataContext = viewModel;

        // The grid is filled once from the current columns, and only then is the handler
        // subscribed, so any ColumnList change made by Initialize also triggers a rebuild.
        RebuildValueColumns();
        viewModel.ColumnList.CollectionChanged += OnColumnsChanged;
        viewModel.Initialize();
        // Post queues the edit on the UI thread instead of running it inside the event; EditNewRow
        // then re-checks that the row is still wanted.
        viewModel.RowEditRequested += (_, row) => Dispatcher.UIThread.Post(() => EditNewRow(row));

        // The update check starts once the window is shown, and its task is not awaited.
        if (checkForUpdates) Opened += (_, _) => viewModel.Updates.CheckQuietlyAsync();
        // Closing runs before Closed, so the session is saved before a restart started by Restart
        // launches the new process.
        Closing += (_, _) => viewModel.SaveSession();
    }

    private void OnColumnsChanged(object? sender, NotifyCollectionChangedEventArgs e) => RebuildValueColumns();

    private void EditNewRow(TreeRowViewModel row)
    {
        var grid = this.FindControl<DataGrid>("StructureGrid")!;
        // Between the post and now, the selection may have moved or the row may have been removed;
        // in that case no edit starts.
        if (grid.SelectedItem != row || !viewModel.TreeRows.Contains(row)) return;
        // The first column is scrolled to and made current before BeginEdit, so editing opens in
        // the row's first cell.
        grid.ScrollIntoView(row, grid.Columns[0]);
        grid.CurrentColumn = grid.Columns[0];
        grid.Focus();
        grid.BeginEdit();
    }

    private void OnRightButtonPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only right-clicks change selection here; other buttons are ignored.
        if (!e.GetCurrentPoint(this).Properties.IsRightButtonPressed) return;

        var source = e.Source as Visual;
        switch (sender)
        {
            case DataGrid grid:
                // Clicks outside any row, such as on headers or empty space, find no DataContext
                // and leave the selection alone; otherwise the clicked item becomes selected
                // before any context menu acts on it.
                if (Row<DataGridRow>(source)?.DataContext is null) return;
                grid.SelectedItem = Row<DataGridRow>(source)!.DataContext!;
                break;
            case ListBox list:
                if (Row<ListBoxItem>(source)?.DataContext is null) return;
                list.SelectedItem = Row<ListBoxItem>(source)!.DataContext!;
                break;
        }
    }

    /// <summary>The row container (a DataGridRow or a ListBoxItem) holding the visual, or null outside a row.</summary>
    private static T? Row<T>(Visual? source) where T : Visual
        => source as T ?? source?.FindAncestorOfType<T>();

    /// <summary>
    /// Columns whose Tag is a string are treated as generated value columns and rebuilt from
    /// scratch; XAML columns without such a tag stay.
    /// </summary>
    private void RebuildValueColumns()
    {
        var grid = this.FindControl<DataGrid>("StructureGrid");
        // Returns quietly when the grid is not present.
        if (grid is null) return;

        // ToList takes a copy, so removing columns does not alter the collection while it is being
        // enumerated.
        foreach (var column in grid.Columns.Where(column => column.Tag is string).ToList())
            grid.Columns.Remove(column);

        // Inserted before the last column, so the row actions stay at the end.
        foreach (var definition in viewModel.Project.Columns.Where(definition => definition.ShowInTree))
            grid.Columns.Insert(grid.Columns.Count - 1, new DataGridTextColumn
            {
                Header = definition.Name,
                Width = new DataGridLength(105),
                IsReadOnly = true,
                Tag = definition.Key,
                Binding = new Avalonia.Data.Binding($"Cells[{definition.Key}]")
            });
    }

    private void OnShowHelp(object? sender, RoutedEventArgs e) => ShowHelp();

    protected override void OnKeyDown(KeyEventArgs e)
    {
        // F1 opens help from anywhere in the window.
        // Ctrl+Z outside text boxes undoes the last deletion; Ctrl+V there pastes rows.
        var source = e.Source as Visual;
        // True when the key came from a TextBox or from anything inside one, so the text box keeps
        // its own undo and paste.
        bool typing = source is TextBox || source?.GetVisualAncestors().OfType<TextBox>().Any() == true;
        // The modifier test is exact, so Ctrl+Shift+Z does not match; when CanUndoDelete is false
        // the key falls through to base.
        if (!typing && e.Key == Key.Z && e.KeyModifiers == KeyModifiers.Control && viewModel.CanUndoDelete)
        {
            viewModel.UndoDeleteCommand.Execute(null);
            e.Handled = true;
            return;
        }

        // Ctrl+V pastes rows only outside text boxes, which paste the text themselves. It is not a
        // window key binding, because key bindings run before the focused text box sees the key.
        if (!typing && e.Key == Key.V && e.KeyModifiers == KeyModifiers.Control)
        {
            viewModel.PasteCommand.Execute(null);
            e.Handled = true;
            return;
        }

        // F1 is checked whether or not a text box has focus.
        if (e.Key == Key.F1)
        {
            ShowHelp();
            e.Handled = true;
            return;
        }

        // Keys that were not handled above go to the default window handling.
        base.OnKeyDown(e);
    }

    private void ShowHelp()
    {
        new HelpWindow().ShowDialog(this);
    }

    // ---- IShellServices ----

    public async Task<string?> ReadClipboardTextAsync()
        => await (GetTopLevel(this)?.Clipboard?.TryGetTextAsync() ?? Task.FromResult<string?>(null));

    public async Task WriteClipboardTextAsync(string text)
    {
        var clipboard = GetTopLevel(this)?.Clipboard;
        // Without a clipboard, the write does nothing.
        if (clipboard is not null) await clipboard.SetTextAsync(text);
    }

    public async Task<string?> PickFileToOpenAsync(string title, IReadOnlyList<FileFilter> filters)
    {
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = false,
            FileTypeFilter = filters.Select(Convert).ToList()
        });
        // A cancelled picker returns an empty list, which gives null; the local path can also be
        // null for storage that is not local.
        return files.Count == 0 ? null : files[0].TryGetLocalPath();
    }

    public async Task<string?> PickFileToSaveAsync(string title, string suggestedName, IReadOnlyList<FileFilter> filters)
    {
        var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = title,
            SuggestedFileName = suggestedName,
            DefaultExtension = Path.GetExtension(suggestedName).TrimStart('.'),
            FileTypeChoices = filters.Select(Convert).ToList()
        });
        // Null when the user cancels.
        return file?.TryGetLocalPath();
    }

    public async Task<ImportChoice?> ShowImportWizardAsync(string fileName, IReadOnlyList<TableSheet> sheets)
        => await new ImportWindow(fileName, sheets).ShowDialog<ImportChoice?>(this);

    public Task<bool> ConfirmAsync(string title, string message) => AskAsync(title, message, Strings.Yes, Strings.Cancel);
    /// <summary>
    /// A null cancel text hides the cancel button; the bool answer is discarded.
    /// </summary>
    public Task ShowMessageAsync(string title, string message) => AskAsync(title, message, "OK", null);

    /// <remarks>Closes the window first and starts the new process from <see cref="Window.Closed"/>.</remarks>
    public void Restart(string executable)
    {
        // Subscribed before Close, so the handler is in place when Closed fires and the new
        // process starts only after the window has shut.
        Closed += (_, _) => ProgramUpdater.Start(executable);
        Close();
    }

    private void AddLanguageMenu(string settingsDirectory)
    {
        // The null-forgiving operator assumes the XAML defines HelpMenu.
        var menu = this.FindControl<MenuItem>("HelpMenu")!;
        menu.Items.Add(new Separator());
        menu.Items.Add(LanguageMenu.Create(settingsDirectory, OfferLanguageRestartAsync));
    }

    private async Task OfferLanguageRestartAsync()
    {
        // Restarts only if the user confirms and the running executable's path is known.
        if (await ConfirmAsync(TalneTra.UI.Resources.Strings.LanguageRestartTitle,
                               TalneTra.UI.Resources.Strings.LanguageRestartQuestion)
            && Environment.ProcessPath is { } executable)
            Restart(executable);
    }

    /// <summary>Asks a yes/no question. <c>Esc</c> cancels.</summary>
    private async Task<bool> AskAsync(string title, string message, string accept, string? cancel)
    {
        // IsDefault lets Enter press this button; IsCancel on the other button handles Esc.
        var okButton = new Button { Content = accept, MinWidth = 90, IsDefault = true };
        var cancelButton = new Button { Content = cancel, MinWidth = 90, IsCancel = true, IsVisible = cancel is not null };
        var dialog = new Window
        {
            Title = title,
            Width = 460,
            SizeToContent = SizeToContent.Height,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            CanResize = false,
            Content = new StackPanel
            {
                Margin = new Thickness(20),
                Spacing = 16,
                Children =
                {
                    new TextBlock { Text = message, TextWrapping = Avalonia.Media.TextWrapping.Wrap },
                    new StackPanel
                    {
                        Orientation = Avalonia.Layout.Orientation.Horizontal,
                        HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right,
                        Spacing = 8,
                        Children = { cancelButton, okButton }
                    }
                }
            }
        };

        // Stays false unless OK is clicked, so Esc, Cancel or closing the dialog by the title bar
        // all count as no.
        bool answer = false;
        okButton.Click += (_, _) => { answer = true; dialog.Close(); };
        cancelButton.Click += (_, _) => dialog.Close();
        await dialog.ShowDialog(this);
        return answer;
    }

    public void RevealFile(string path)
    {
        try
        {
            // Opens the file's containing directory through the shell; any exception is logged as
            // a warning instead of reaching the caller.
            if (Path.GetDirectoryName(path) is { } directory)
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(directory) { UseShellExecute = true });
        }
        catch (Exception exception)
        {
            AppLog.Warning(exception, "Could not reveal {Path}", path);
        }
    }

    /// <summary>
    /// Copies the filter's patterns into a new array for Avalonia's picker file type.
    /// </summary>
    private static FilePickerFileType Convert(FileFilter filter)
        => new(filter.Name) { Patterns = filter.Patterns.ToArray() };
}
