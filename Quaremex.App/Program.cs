/*
 * Starts the desktop program: applies the saved language, sets up logging and fault handlers, runs
 * the Avalonia lifetime until it ends, then closes the log.
 */
using Avalonia;
using Quaremex.App.Services;
using Quaremex.IO.Projects;

namespace Quaremex.App;

public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // The language is chosen before any window or text is built.
        TalneTra.LanguageMenu.ApplySaved(SessionStore.Default.Directory);
        AppLog.Initialize();
        AppLog.CatchEverything();
        try
        {
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        }
        finally
        {
            // Runs even if the lifetime throws, so the stop line is written and the log file is
            // flushed.
            AppLog.Shutdown();
        }
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UsePlatformDetect().LogToTrace();
}
