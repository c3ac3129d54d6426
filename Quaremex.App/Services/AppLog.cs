using System.Globalization;

using Serilog;

using Quaremex.App.Resources;
using Quaremex.IO.Projects;

namespace Quaremex.App.Services;

/// <summary>
/// The program's own record of what it did: one file per day, newest line
/// last, each file kept small and the oldest removed so the folder stays small.
///
/// It records events (opened, exported, failed), so that a failure after the
/// fact can still be found.
/// </summary>
public static class AppLog
{
    /// <summary>
    /// Millisecond timestamps and a three-letter level such as [INF]. With :lj, strings are written
    /// unquoted and objects as JSON.
    /// </summary>
    private const string OutputTemplate =
        "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {Message:lj}{NewLine}{Exception}";

    /// <summary>The folder holding the dated files.</summary>
    public static string Directory { get; private set; } = string.Empty;

    /// <summary>
    /// The default folder is "logs" under the settings directory.
    /// </summary>
    public static void Initialize() => Initialize(Path.Combine(SessionStore.Default.Directory, "logs"));

    public static void Initialize(string directory)
    {
        // Set before the folder is created, so UnexpectedMessage still names the intended folder
        // if creation fails.
        Directory = directory;

        // Closing the previous logger first lets Initialize run again, for example with another
        // folder, without the old file held open.
        Serilog.Log.CloseAndFlush();
        try
        {
            System.IO.Directory.CreateDirectory(directory);
            // A new file starts each day and again whenever one reaches 8 MiB. Only 7 files are
            // kept, about 56 MiB at most, so a busy day can push out earlier days. shared lets two
            // running copies write to the same file.
            Serilog.Log.Logger = new Serilog.LoggerConfiguration()
                .MinimumLevel.Information()
                .WriteTo.File(Path.Combine(directory, "quaremex-.log"),
                    fileSizeLimitBytes: 8 * 1024 * 1024,
                    rollingInterval: Serilog.RollingInterval.Day,
                    rollOnFileSizeLimit: true,
                    retainedFileCountLimit: 7,
                    shared: true,
                    outputTemplate: OutputTemplate)
                .CreateLogger();

            // Each session opens with the version and machine, so a log read later says what
            // produced it.
            Serilog.Log.Information("{App} {Version} started on {Os} / {Runtime}",
                AppInfo.Name, AppInfo.Version, AppInfo.OperatingSystem, AppInfo.Runtime);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A log that cannot be written is no reason to refuse to start.
            Serilog.Log.Logger = Serilog.Core.Logger.None;
        }
    }

    /// <summary>
    /// Everything a model does not deal with, in one place — an event handler
    /// written as <c>async void</c> is the classic way to lose a fault silently.
    /// </summary>
    public static void CatchEverything()
    {
        // Flushed here because the process may end as soon as this handler returns.
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            if (args.ExceptionObject is Exception ex)
                Fatal(ex, "Unhandled exception, terminating: {Terminating}", args.IsTerminating);
            Serilog.Log.CloseAndFlush();
        };

        TaskScheduler.UnobservedTaskException += (_, args) =>
        {
            Error(args.Exception, "Unobserved task exception");
            // Marked observed once logged, so the runtime does not treat it as unobserved again.
            args.SetObserved();
        };
    }

    public static void Information(string template, params object[] values) =>
        Write(() => Serilog.Log.Information(template, values));

    public static void Warning(Exception exception, string template, params object[] values) =>
        Write(() => Serilog.Log.Warning(exception, template, values));

    public static void Error(Exception exception, string template, params object[] values) =>
        Write(() => Serilog.Log.Error(exception, template, values));

    public static void Fatal(Exception exception, string template, params object[] values) =>
        Write(() => Serilog.Log.Fatal(exception, template, values));

    /// <summary>
    /// After CloseAndFlush the static logger writes nothing until Initialize is called again.
    /// </summary>
    public static void Shutdown()
    {
        Write(() => Serilog.Log.Information("{App} stopped", AppInfo.Name));
        Serilog.Log.CloseAndFlush();
    }

    /// <summary>
    /// Only I/O and disposed-object errors are swallowed; anything else still reaches the caller.
    /// </summary>
    private static void Write(Action write)
    {
        try
        {
            write();
        }
        catch (Exception exception) when (exception is IOException or ObjectDisposedException)
        {
            // Logging must never be the thing that brings the program down.
        }
    }

    /// <summary>
    /// The standard line for "that did not work": the reason, with the log
    /// folder so there is somewhere to look — and to send.
    /// </summary>
    public static string UnexpectedMessage(Exception exception) =>
        string.Format(CultureInfo.CurrentCulture, Strings.UnexpectedError, exception.Message, Directory);
}
