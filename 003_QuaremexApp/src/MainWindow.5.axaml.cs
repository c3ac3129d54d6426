using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.VisualTree;

using PkUtils.Platform.Updates;

using Quaremex.App.Services;
using Quaremex.App.ViewModels;
using Quaremex.IO.Import;
using Quaremex.IO.Projects;

namespace Quaremex.App;

/// <summary>The window shell, dealing with the clipboard, file pickers and the closing lifecycle, which have no
/// business in the view model.</summary>
public partial class MainWindow : Window, IShellServices
{
    private readonly MainWindowViewModel viewModel;

    public MainWindow() : this(SessionStore.Default, checkForUpdates: true)
    {
    }

    /// <param name="session">Where the state is kept.</param>
    internal MainWindow(SessionStore session, bool checkForUpdates)
    {
        this.InitializeComponent();
        this.viewModel = new MainWindowViewModel(this, session);
        this.DataContext = this.viewModel;
        this.RebuildValueColumns();
        // This handler is attached before Initialize, so any column change made during Initialize
        // also rebuilds the grid.
        this.viewModel.ColumnList.CollectionChanged += this.OnColumnsChanged;
        this.viewModel.Initialize();
        // The edit is posted rather than run at once, so the new row has been laid out in the grid
        // before editing begins.
        this.viewModel.RowEditRequested += (_, row) => Dispatcher.UIThread.Post(() => this.EditNewRow(row));
        if (checkForUpdates)
            this.Opened += (_, _) => this.viewModel.Updates.LookQuietlyAsync();
        this.Closing += (_, _) => this.viewModel.SaveSession();
    }

    private void OnColumnsChanged(object? sender, NotifyCollectionChangedEventArgs e) => this.RebuildValueColumns();

    /// <summary>Starts editing the freshly added parameter row's name, once it has been laid out.</summary>
    private void EditNewRow(TreeRowViewModel row)
    {
        var grid = this.FindControl<DataGrid>("StructureGrid")!;
        // By the time the posted call runs, the selection may have moved or the row may be gone;
        // in that case nothing is edited.
        if (!ReferenceEquals(grid.SelectedItem, row) || !this.viewModel.TreeRows.Contains(row))
            return;
        // The row is scrolled into view before BeginEdit, so that the cell being edited is on
        // screen.
        grid.ScrollIntoView(row, grid.Columns[0]);
        grid.CurrentColumn = grid.Columns[0];
        grid.Focus();
        grid.BeginEdit();
    }

    /// <summary>Selects the row under a right click, so its menu applies to it.</summary>
    private void OnRightButtonPressed(object? sender, PointerPressedEventArgs e)
    {
        // Other buttons are ignored. If no row item is found under the pointer, the switch matches
        // no case and the selection stays as it was.
        if (!e.GetCurrentPoint(this).Properties.IsRightButtonPressed)
            return;
        var source = e.Source as Visual;
        switch (sender)
        {
            case DataGrid grid when Row<DataGridRow>(source)?.DataContext is { } item:
                grid.SelectedItem = item;
                break;
            case ListBox list when Row<ListBoxItem>(source)?.DataContext is { } item:
                list.SelectedItem = item;
                break;
        }
    }

    /// <summary>Lays out a column per visible value column.</summary>
    private void RebuildValueColumns()
    {
        var grid = this.FindControl<DataGrid>("StructureGrid");
        if (grid is null)
            return;
        // Only columns carrying a string tag are removed, so the grid's other columns stay in
        // place. ToList takes a copy first, because removing items from a collection while
        // enumerating it would throw.
        foreach (var column in grid.Columns.Where(column => column.Tag is string).ToList())
            grid.Columns.Remove(column);
        foreach (var definition in this.viewModel.Project.Columns.Where(definition => definition.ShowInTree))
            grid.Columns.Add(new DataGridTextColumn
            {
                Header = definition.Name,
                Width = new DataGridLength(105),
                IsReadOnly = true,
                Tag = definition.Key,
                Binding = new Avalonia.Data.Binding($"Cells[{definition.Key}]")
            });
    }

    /// <summary>F1 and the Help menu both open the help window.</summary>
    private void OnShowHelp(object? sender, RoutedEventArgs e) => this.ShowHelp();

    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Ctrl+Z in a text field belongs to the field &#8212; it undoes the typing there.
        var focused = e.Source as Visual;
        var typing = focused is TextBox || (focused?.GetVisualAncestors().OfType<TextBox>().Any() ?? false);
        // The modifiers must be exactly Control, so Ctrl+Shift+Z is not treated as an undo. When
        // there is nothing to undo, the key passes on to the base handler.
        if (!typing && e.Key == Key.Z && e.KeyModifiers == KeyModifiers.Control && this.viewModel.CanUndoDelete) {
            this.viewModel.UndoDeleteCommand.Execute(null);
            e.Handled = true;
            return;
        }
        if (e.Key == Key.F1) {
            this.ShowHelp();
            e.Handled = true;
            return;
        }
        base.OnKeyDown(e);
    }

    private void ShowHelp() => new HelpWindow().ShowDialog(this);

    #region IShellServices

    public async Task<string?> ReadClipboardTextAsync()
    {
        var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
        return clipboard is null ? null : await clipboard.TryGetTextAsync();
    }

    public async Task WriteClipboardTextAsync(string text)
    {
        var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
        if (clipboard is not null)
            await clipboard.SetTextAsync(text);
    }

    public async Task<string?> PickFileToOpenAsync(string title, IReadOnlyList<FileFilter> filters)
    {
        var result = await this.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = false,
            FileTypeFilter = filters.Select(Convert).ToList()
        });
        // Cancelling the dialog gives an empty list, which is returned as null. A file with no
        // local path also comes back as null.
        return result.Count == 0 ? null : result[0].TryGetLocalPath();
    }

    public async Task<string?> PickFileToSaveAsync(string title, string suggestedName, IReadOnlyList<FileFilter> filters)
    {
        var result = await this.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = title,
            SuggestedFileName = suggestedName,
            DefaultExtension = Path.GetExtension(suggestedName).TrimStart('.'),
            FileTypeChoices = filters.Select(Convert).ToList()
        });
        return result?.TryGetLocalPath();
    }

    public async Task<ImportChoice?> ShowImportWizardAsync(string fileName, IReadOnlyList<TableSheet> sheets)
        => await new ImportWindow(fileName, sheets).ShowDialog<ImportChoice?>(this);

    public Task<bool> ConfirmAsync(string title, string message) => this.AskAsync(title, message, accept: "Да", cancel: "Отмена");
    public Task ShowMessageAsync(string title, string message) => this.AskAsync(title, message, accept: "OK", cancel: null);

    /// <summary>Closes the program and starts the updater once this window has closed.</summary>
    public void Restart(string executable) {
        // The updater is hooked to Closed, which fires after the Closing handler has saved the
        // session.
        this.Closed += (_, _) => ProgramUpdater.Start(executable);
        this.Close();
    }
    #endregion

    /// <summary>A modal message with an OK and, when <paramref name="cancel"/> is given, a cancel button.</summary>
    private async Task<bool> AskAsync(string title, string message, string accept, string? cancel)
    {
        var ok = new Button { Content = accept, MinWidth = 90, IsDefault = true };
        // When no cancel text is given, the button is still created but hidden, which leaves a
        // single OK button.
        var no = new Button { Content = cancel, MinWidth = 90, IsCancel = true, IsVisible = cancel is not null };
        var window = new Window { Title = title, Width = 460, SizeToContent = SizeToContent.Height, WindowStartupLocation = WindowStartupLocation.CenterOwner, CanResize = false };
        window.Content = new StackPanel {
            Margin = new Thickness(20),
            Spacing = 16,
            Children = { new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap }, new StackPanel {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Spacing = 8,
                Children = { no, ok }
            } }
        };
        // Closing the dialog any other way than with OK leaves the answer false.
        var answer = false;
        ok.Click += (_, _) => { answer = true; window.Close(); };
        no.Click += (_, _) => window.Close();
        await window.ShowDialog(this);
        return answer;
    }

    /// <summary>Opens the folder holding <paramref name="path"/>.</summary>
    public void RevealFile(string path) {
        try {
            // GetDirectoryName returns null for a root path, and then nothing is opened.
            var folder = Path.GetDirectoryName(path);
            if (folder is not null)
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(folder) { UseShellExecute = true });
        } catch (Exception ex) {
            // A failure to open the folder is only logged and does not interrupt the user.
            AppLog.Warning(ex, "Could not reveal {Path}", path);
        }
    }

    private static FilePickerFileType Convert(FileFilter filter) => new(filter.Name) { Patterns = filter.Patterns.ToArray() };
}
