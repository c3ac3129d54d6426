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
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<Quaremex.App.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

/// <summary>A real MainWindow over a session in a temporary folder, with the update check off.</summary>
public sealed class OpenWindow : IDisposable
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("quaremex-window-").FullName;
    public SessionStore Store { get; }
    public MainWindow Window { get; }
    public MainWindowViewModel Model => (MainWindowViewModel)Window.DataContext!;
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
        var names = open.Grid.ItemsSource!.Cast<TreeRowViewModel>().Select(row => row.Item.Name).ToList();

        Assert.True(open.Model.IsSampleProject);
        Assert.Contains(sample.Roots()[0].Name, names);
        Assert.True(names.Count > 3);
    }
}
