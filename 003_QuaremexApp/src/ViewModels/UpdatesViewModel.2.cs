using System.Net.Http;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TalneTra.Platform.Updates;
using Quaremex.App.Services;

namespace Quaremex.App.ViewModels;

/// <summary>What the program knows about its updates: whether there is a
/// newer version, and the commands that act on it.</summary>
public sealed partial class UpdatesViewModel : ObservableObject
{
    /// <summary>The name the site knows this program under.</summary>
    public const string Product = "quaremex";

    /// <summary>
    /// One client for the whole process, shared by every instance, so repeated checks reuse its
    /// connections instead of opening new ones.
    /// </summary>
    private static readonly HttpClient Web = TalneTraSite.CreateClient("Quaremex", AppInfo.Version);

    private readonly IShellServices shell;
    private readonly ProgramUpdater updater;

    /// <summary>
    /// The update the last check returned; null when the last check found nothing or has not run.
    /// </summary>
    private AvailableUpdate? found;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasNotice))]
    public partial string? Notice { get; set; }

    public UpdatesViewModel(IShellServices shell, ProgramUpdater updater)
    {
        this.shell = shell;
        this.updater = updater;
    }

    public bool HasNotice => Notice is not null;

    /// <summary>The copy for this executable, keeping its update state under
    /// the given settings directory.</summary>
    public static UpdatesViewModel ForThisProgram(IShellServices shell, string settingsDirectory) =>
        new(shell, ProgramUpdater.ForThisProgram(
            Product, Web, Path.Combine(settingsDirectory, "updates")));

    /// <summary>A quiet look at start-up: one request, a notice if there is a
    /// new version, nothing at all if there is not or the check fails.
    /// Never asks, never downloads.</summary>
    public async Task LookQuietlyAsync()
    {
        try
        {
            // Any exception other than UpdateException propagates to the caller; only the expected
            // update failures are swallowed here.
            found = await updater.Check();
            Notice = found is null ? null : $"Вышла версия {found.Version}.";
        }
        catch (UpdateException ex)
        {
            AppLog.Warning(ex, "Update check failed");
        }
    }

    [RelayCommand]
    private async Task CheckAsync()
    {
        // A build that cannot update itself is told so without any network request.
        if (!updater.CanUpdate)
        {
            await shell.ShowMessageAsync("Обновления",
                "Эта сборка сделана не из выпуска и сама не обновляется. Новые версии — на talnetra.example.");
            return;
        }

        try
        {
            found = await updater.Check();
            if (found is null)
            {
                Notice = null;
                await shell.ShowMessageAsync("Обновления",
                    "У вас последняя версия: " + AppInfo.Version + ".");
                return;
            }

            var agreed = await shell.ConfirmAsync("Обновление",
                $"Вышла версия {found.Version}. Скачать и установить? " +
                "Программа перезапустится, текущий проект откроется снова.");
            if (!agreed) return;

            // Captured once so the progress callback keeps showing this version even if a later
            // check replaces the found update.
            var version = found.Version;
            Notice = $"Загрузка версии {version}…";

            // Progress reports a share from 0 to 1; P0 turns 0.42 into a whole percentage such as
            // "42 %", depending on culture.
            var script = await updater.Install(found, new Progress<double>(share =>
                Notice = $"Загрузка версии {version}: {share:P0}"));

            // Reached only after Install returns, so a failed download or verification never
            // restarts the program.
            shell.Restart(script);
        }
        catch (UpdateException ex)
        {
            AppLog.Warning(ex, "Update failed");
            // Clears the download progress so a failed attempt leaves no stale percentage on
            // screen.
            Notice = null;
            await shell.ShowMessageAsync("Обновление не установлено", ex.Error switch
            {
                UpdateError.NoConnection => "Не удалось связаться с сайтом. Проверьте подключение к интернету.",
                UpdateError.BadSignature or UpdateError.BadChecksum =>
                    "Обновление не прошло проверку подлинности и не будет установлено.",
                _ => "Не удалось установить обновление: " + ex.Message,
            });
        }
    }
}
