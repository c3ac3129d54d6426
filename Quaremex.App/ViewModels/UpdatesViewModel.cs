/*
 * Checks for and installs program updates through a ProgramUpdater, reporting through the shell's
 * dialogs and a bindable Notice line. The quiet check only records the update it finds and sets
 * Notice, asking nothing. The Check command checks again, asks before installing, shows download
 * progress in Notice and restarts from the installed folder. Both share the found field. Failures
 * of type UpdateException are logged; the command also clears Notice and names the cause.
 */
using System.Globalization;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using TalneTra.Platform.Updates;

using Quaremex.App.Resources;
using Quaremex.App.Services;

namespace Quaremex.App.ViewModels;

public sealed partial class UpdatesViewModel : ObservableObject
{
    /// <summary>
    /// The product code that ForThisProgram passes to the updater.
    /// </summary>
    public const string Product = "quaremex";

    public UpdatesViewModel(IShellServices shell, ProgramUpdater updater)
    {
        this.shell = shell;
        this.updater = updater;
    }

    /// <summary>
    /// The generated notice property raises a change for this as well.
    /// </summary>
    public bool HasNotice => Notice is not null;

    public static UpdatesViewModel ForThisProgram(IShellServices shell,
        string settingsDirectory) =>
        new(shell, ProgramUpdater.ForThisProgram(Product, Web,
            Path.Combine(settingsDirectory, "updates")));

    public async Task CheckQuietlyAsync()
    {
        try
        {
            // On an UpdateException, Notice and found keep their previous values. Any other
            // exception reaches the caller.
            found = await updater.Check();
            Notice = found is null ? null
                : string.Format(CultureInfo.CurrentCulture, Strings.VersionOut, found.Version);
        }
        catch (UpdateException ex)
        {
            AppLog.Warning(ex, "Update check failed");
        }
    }

    [RelayCommand]
    private async Task CheckAsync()
    {
        // A build that cannot update itself gets an explanation instead of a check.
        if (!updater.CanUpdate)
        {
            await shell.ShowMessageAsync(Strings.UpdatesTitle, Strings.UpdatesDevBuild);
            return;
        }

        try
        {
            found = await updater.Check();
            if (found is null)
            {
                Notice = null;
                await shell.ShowMessageAsync(Strings.UpdatesTitle,
                    string.Format(CultureInfo.CurrentCulture, Strings.LatestVersion, AppInfo.Version));
                return;
            }

            if (!await shell.ConfirmAsync(Strings.UpdateTitle,
                string.Format(CultureInfo.CurrentCulture, Strings.UpdateAsk, found.Version)))
                return;

            // The version is copied to a local so the progress callback does not read the shared
            // found field.
            var version = found.Version;
            Notice = string.Format(CultureInfo.CurrentCulture, Strings.UpdateDownloading, version);
            var folder = await updater.Install(found, new Progress<double>(share => Notice =
                string.Format(CultureInfo.CurrentCulture, Strings.UpdateProgress, version, share)));
            // Reached only after Install returns the folder; a decline or no update returns
            // earlier.
            shell.Restart(folder);
        }
        catch (UpdateException ex)
        {
            AppLog.Warning(ex, "Update failed");
            Notice = null;
            await shell.ShowMessageAsync(Strings.UpdateNotInstalled, ex.Error switch
            {
                // No connection is the one circumstance worth naming: retrying
                // after it returns is the useful advice.
                UpdateError.Unreachable => Strings.UpdatesNoConnection,

                // A package that came back altered or unreadable is not to be
                // trusted, whatever the cause.
                UpdateError.TamperingDetected
                    or UpdateError.ArchiveUnreadable => Strings.UpdatesNotTrusted,

                _ => string.Format(CultureInfo.CurrentCulture, Strings.UpdateFailed, ex.Message)
            });
        }
    }

    /// <summary>
    /// One client shared by every instance, built from the program's name and version.
    /// </summary>
    private static readonly System.Net.Http.HttpClient Web =
        TalneTraSite.CreateClient(AppInfo.Name, AppInfo.Version);

    private readonly ProgramUpdater updater;

    private readonly IShellServices shell;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasNotice))] private string? notice;
    private AvailableUpdate? found;
}
