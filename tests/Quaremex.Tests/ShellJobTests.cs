/*
 * Runs the window's shell tasks end to end. F1 opens the help, whose button copies system details
 * to the clipboard, and every shortcut listed in the help must have a key binding. The update
 * check answers from a local feed and may install and restart. Choosing a language is written to a
 * file and a restart is offered, and an unexpected error is logged with its folder named in the
 * status. Window tests use the headless OpenWindow; the others use a TestShell that records
 * messages, queued file picks and restarts.
 */
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Quaremex.App;
using Quaremex.App.Resources;
using Quaremex.App.Services;
using Quaremex.App.ViewModels;
using Quaremex.IO.Projects;
using TalneTra.Platform.Updates;
using Xunit;

namespace Quaremex.Tests;

/// <summary>
/// The shell's jobs: help, updates, language and log. In the TalneTra collection, because the update
/// feed it serves sets TALNETRA_SITE.
/// </summary>
[Collection(nameof(TalneTraTests))]
public sealed class ShellJobTests
{
    [AvaloniaFact]
    public async Task F1_OpensTheHelp_WhoseButtonCopiesTheSystemInfo()
    {
        using var open = new OpenWindow();

        // Key handling opens the help as an owned window, which exists only after queued jobs run.
        open.Window.KeyPressQwerty(PhysicalKey.F1, RawInputModifiers.None);
        Dispatcher.UIThread.RunJobs();

        var help = Assert.IsType<HelpWindow>(Assert.Single(open.Window.OwnedWindows));
        help.GetVisualDescendants().OfType<Button>().Single(button => Equals(button.Content, Strings.HelpCopySystemInfo))
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();
        // The copied text starts with the name and version on one line and the operating system on
        // the next.
        Assert.StartsWith(AppInfo.Name + " " + AppInfo.Version + Environment.NewLine + AppInfo.OperatingSystem,
            await help.Clipboard!.TryGetTextAsync());
    }

    [AvaloniaFact]
    public void HelpShortcuts_EachHasItsKeyInTheWindow()
    {
        using var open = new OpenWindow();
        // Gestures of bindings that have a command, normalised through ToString. Arrow glyphs in
        // the help text are replaced by key names so that KeyGesture.Parse accepts them.
        var bound = open.Window.KeyBindings.Where(binding => binding.Command is not null)
            .Select(binding => binding.Gesture!.ToString()).ToHashSet();

        // F1 and Ctrl+V are handled in MainWindow.OnKeyDown, so that text boxes keep their own paste.
        foreach (var keys in new HelpViewModel().Shortcuts.Select(shortcut => shortcut.Keys).Except(["F1", "Ctrl+V"]))
            Assert.Contains(KeyGesture.Parse(keys.Replace("→", "Right").Replace("←", "Left")).ToString(), bound);
    }

    [Theory]
    [InlineData("1.0.0", false, nameof(Strings.UpdateAsk))]
    [InlineData("1.0.0", true, nameof(Strings.UpdatesNotTrusted))]
    [InlineData("1.1.0", false, nameof(Strings.LatestVersion))]
    [InlineData("1.0.0-dev", false, nameof(Strings.UpdatesDevBuild))]
    public async Task Updates_NoticeAtStart_ThenCheckAnswersOrInstallsAndRestarts(string running, bool tampered, string answer)
    {
        var folder = Directory.CreateTempSubdirectory("quaremex-updates-").FullName;
        using var feed = new TalneTraTests();
        // The feed offers 1.1.0. The tampered case publishes it with 64 zeros in place of the
        // default value, and the check must then refuse the update.
        feed.Publish("1.1.0", TalneTraTests.Zip(), tampered ? new string('0', 64) : null);
        var shell = new TestShell();
        // The updater is told which version is running, so one published version yields a
        // different answer in each case.
        var updates = new UpdatesViewModel(shell, new ProgramUpdater(UpdatesViewModel.Product, running,
            TalneTraSite.CreateClient(AppInfo.Name, running), folder));
        try
        {
            // The quiet start-up check sets a notice for every running version except the
            // published one, the dev build included.
            await updates.CheckQuietlyAsync();
            Assert.Equal(running == "1.1.0" ? null : string.Format(CultureInfo.CurrentCulture, Strings.VersionOut, "1.1.0"),
                updates.Notice);

            await updates.CheckCommand.ExecuteAsync(null);

            // The expected text is the resource named by the case, in the current UI language.
            // Only LatestVersion is filled with the app's own version; the others get 1.1.0.
            var text = Strings.ResourceManager.GetString(answer, CultureInfo.CurrentUICulture)!;
            Assert.Equal(string.Format(CultureInfo.CurrentCulture, text, answer == nameof(Strings.LatestVersion) ? AppInfo.Version : "1.1.0"),
                shell.Messages.Last());
            // Only the UpdateAsk case installs and restarts, and the restarted file holds the
            // published package's content.
            Assert.Equal(answer == nameof(Strings.UpdateAsk) ? "new build" : null,
                shell.Restarted is { } executable ? File.ReadAllText(executable) : null);
        }
        finally
        {
            Directory.Delete(folder, recursive: true);
        }
    }

    [AvaloniaFact]
    public void Language_ChoiceIsSaved_AndARestartIsOffered()
    {
        using var open = new OpenWindow();
        // The language submenu is the last item of the Help menu.
        var language = open.Window.FindControl<MenuItem>("HelpMenu")!.Items.OfType<MenuItem>().Last();

        language.Items.OfType<MenuItem>().Single(item => (string?)item.Header == "Русский")
            .RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        Dispatcher.UIThread.RunJobs();

        // The choice is stored as a language code in language.txt in the window's folder.
        Assert.Equal("ru", File.ReadAllText(Path.Combine(open.Folder, "language.txt")));
        var ask = Assert.Single(open.Window.OwnedWindows);
        Assert.Contains(ask.GetVisualDescendants().OfType<TextBlock>(),
            block => block.Text == TalneTra.UI.Resources.Strings.LanguageRestartQuestion);
        // Declined: a restart here would start the test host again.
        ask.GetVisualDescendants().OfType<Button>().Single(button => button.IsCancel)
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();
        // Cancelling closes the question, leaving no owned window.
        Assert.Empty(open.Window.OwnedWindows);
    }

    [AvaloniaFact]
    public async Task UnexpectedError_NamesTheLogFolder_WhereItIsLogged()
    {
        var folder = Directory.CreateTempSubdirectory("quaremex-log-").FullName;
        var logs = Path.Combine(folder, "logs");
        try
        {
            // Logging goes to a logs subfolder of the temporary folder, so the test can find the
            // single file it writes.
            AppLog.Initialize(logs);
            var shell = new TestShell();
            var model = new MainWindowViewModel(shell, new SessionStore(folder));
            model.Initialize();

            // A folder is no file: reading it fails in a way the open command does not expect.
            shell.Files.Enqueue(folder);
            // Shutdown comes before the log file is read, and runs again in finally in case an
            // assertion fails earlier.
            await model.OpenProjectCommand.ExecuteAsync(null);
            AppLog.Shutdown();

            // The status message includes the log folder's path.
            Assert.Contains(logs, model.Status);
            Assert.Contains("Unexpected failure while opening project",
                File.ReadAllText(Assert.Single(Directory.GetFiles(logs, "quaremex-*.log"))));
        }
        finally
        {
            AppLog.Shutdown();
            Directory.Delete(folder, recursive: true);
        }
    }
}
