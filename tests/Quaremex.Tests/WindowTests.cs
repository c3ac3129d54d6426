/*
 * Runs the program's own App on Avalonia's headless platform, so [AvaloniaFact] tests can open a
 * real MainWindow. OpenWindow creates a SessionStore in a fresh temporary folder, shows the window
 * with update checks off, and exposes its view model and structure grid; Dispose closes the
 * window, then deletes the folder. WindowTests checks that a start without a saved session shows
 * the sample project. TestShell answers shell dialogs from values a test sets beforehand and
 * records messages, revealed paths and the restart target.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Quaremex.App;
using Quaremex.App.ViewModels;
using Quaremex.Domain;
using Quaremex.IO.Projects;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(Quaremex.Tests.TestApp))]

namespace Quaremex.Tests;

/// <summary>The program's own App on Avalonia's headless platform.</summary>
public static class TestApp
{
    /// <summary>
    /// The assembly attribute points the headless test runner at this builder.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<Quaremex.App.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

/// <summary>A real MainWindow over a session in a temporary folder, with the update check off.</summary>
public sealed class OpenWindow : IDisposable
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("quaremex-window-").FullName;
    public SessionStore Store { get; }
    public MainWindow Window { get; }
    /// <summary>
    /// The cast throws if the window's DataContext is not a MainWindowViewModel.
    /// </summary>
    public MainWindowViewModel Model => (MainWindowViewModel)Window.DataContext!;
    /// <summary>
    /// Looked up by the control's name; the null-forgiving operator assumes the window defines it.
    /// </summary>
    public DataGrid Grid => Window.FindControl<DataGrid>("StructureGrid")!;

    public OpenWindow()
    {
        Store = new SessionStore(Folder);
        Window = new MainWindow(Store, checkForUpdates: false);
        Window.Show();
    }

    public void Dispose()
    {
        Window.Close();
        // The window is closed first, before its session folder is removed.
        Directory.Delete(Folder, recursive: true);
    }
}

public sealed class WindowTests
{
    [AvaloniaFact]
    public void Start_WithoutSession_ShowsTheSampleInTheStructureGrid()
    {
        using var open = new OpenWindow();
        var sample = SampleProject.Create();
        // Each grid row is a TreeRowViewModel; the item names are collected to compare with the
        // sample.
        var names = open.Grid.ItemsSource!.Cast<TreeRowViewModel>().Select(row => row.Item.Name).ToList();

        Assert.True(open.Model.IsSampleProject);
        Assert.Contains(sample.Roots()[0].Name, names);
        // More than three rows shows that the grid lists more than the sample's first root.
        Assert.True(names.Count > 3);
    }
}

/// <summary>
/// Answers the dialogs a job asks for, for jobs whose dialogs a test cannot answer through the
/// window: the next file to open or save, the wizard's choice, the answer to a question.
/// </summary>
public sealed class TestShell : Quaremex.App.Services.IShellServices
{
    public string? Clipboard { get; set; }
    /// <summary>
    /// Each open or save pick dequeues one entry, so a test must enqueue one per dialog; an empty
    /// queue makes Dequeue throw.
    /// </summary>
    public Queue<string?> Files { get; } = new();
    /// <summary>
    /// When no wizard is set, the import wizard answers null.
    /// </summary>
    public Func<IReadOnlyList<Quaremex.IO.Import.TableSheet>, Quaremex.App.Services.ImportChoice?>? Wizard { get; set; }
    /// <summary>
    /// Every confirmation returns this value, true unless a test changes it.
    /// </summary>
    public bool Answer { get; set; } = true;
    public List<string> Messages { get; } = [];
    public List<string> Revealed { get; } = [];
    public string? Restarted { get; private set; }

    public Task<string?> ReadClipboardTextAsync() => Task.FromResult(Clipboard);
    public Task WriteClipboardTextAsync(string text) { Clipboard = text; return Task.CompletedTask; }
    public Task<string?> PickFileToOpenAsync(string title, IReadOnlyList<Quaremex.App.Services.FileFilter> filters) => Task.FromResult(Files.Dequeue());
    public Task<string?> PickFileToSaveAsync(string title, string suggestedName, IReadOnlyList<Quaremex.App.Services.FileFilter> filters) => Task.FromResult(Files.Dequeue());
    public Task<Quaremex.App.Services.ImportChoice?> ShowImportWizardAsync(string fileName, IReadOnlyList<Quaremex.IO.Import.TableSheet> sheets) => Task.FromResult(Wizard?.Invoke(sheets));
    /// <summary>
    /// Questions and plain messages both go into Messages, in the order they were shown.
    /// </summary>
    public Task<bool> ConfirmAsync(string title, string message) { Messages.Add(message); return Task.FromResult(Answer); }
    public Task ShowMessageAsync(string title, string message) { Messages.Add(message); return Task.CompletedTask; }
    /// <summary>
    /// Only records the executable, so a test can check a restart was asked for without one
    /// happening.
    /// </summary>
    public void Restart(string executable) => Restarted = executable;
    public void RevealFile(string path) => Revealed.Add(path);
}
