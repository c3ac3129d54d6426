using Serilog;
using Serilog.Events;
using Serilog.Sinks.File;
using Quaremex.IO.Projects;

namespace Quaremex.App.Services;

/// <summary>
/// Журнал работы для диагностики. Пишется только на диск.
/// </summary>
public static class AppLog
{
    private const string OutputTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {Message:lj}{NewLine}{Exception}";

    public static string Directory { get; private set; } = string.Empty;

    /// <summary>
    /// Вести журнал в папке «logs» каталога сеанса.
    /// </summary>
    public static void Initialize() =>
        Initialize(Path.Combine(SessionStore.Default.Directory, "logs"));

    /// <summary>Writes the log under the given folder.</summary>
    public static void Initialize(string directory)
    {
        // Set before anything can fail, so messages that point to the log name this folder even
        // when logging was switched off.
        Directory = directory;
        // Flushes and releases the previous logger, so initialising twice leaves no file held
        // open.
        Log.CloseAndFlush();

        try
        {
            System.IO.Directory.CreateDirectory(directory);

            // Files roll daily and again past 8 MiB (8 × 1024 × 1024 = 8,388,608 bytes); at most
            // seven are kept. Shared mode lets two running copies write to the same file.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Information()
                .WriteTo.File(
                    Path.Combine(directory, "quaremex-.log"),
                    fileSizeLimitBytes: 8 * 1024 * 1024,
                    rollingInterval: RollingInterval.Day,
                    rollOnFileSizeLimit: true,
                    retainedFileCountLimit: 7,
                    shared: true,
                    outputTemplate: OutputTemplate)
                .CreateLogger();

            Log.Information("{App} {Version} started on {Os} / {Runtime}",
                AppInfo.Name, AppInfo.Version, AppInfo.OperatingSystem, AppInfo.Runtime);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // With no writable folder the program keeps running with a logger that discards
            // everything.
            Log.Logger = Serilog.Core.Logger.None;
        }
    }

    /// <summary>Подцепить события, по которым приложение иначе молча умерло бы.</summary>
    public static void CatchEverything()
    {
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            if (args.ExceptionObject is Exception ex)
            {
                Fatal(ex, "Unhandled exception, terminating: {Terminating}", args.IsTerminating);
            }
            // The process may be ending, so the fatal record is flushed to disk now rather than
            // lost in the buffer.
            Log.CloseAndFlush();
        };

        TaskScheduler.UnobservedTaskException += (_, args) =>
        {
            Error(args.Exception, "Unobserved task exception");
            // Marks the exception handled so it is only logged and never escalates.
            args.SetObserved();
        };
    }

    /// <summary>
    /// Запись не имеет права уронить то, ради чего она шла: писать можно в любой момент,
    /// и иногда — когда журнал только что закрыли или диск перестал быть.
    /// </summary>
    public static void Information(string template, params object[] values) =>
        Write(() => Log.Information(template, values));

    public static void Warning(Exception exception, string template, params object[] values) =>
        Write(() => Log.Warning(exception, template, values));

    public static void Error(Exception exception, string template, params object[] values) =>
        Write(() => Log.Error(exception, template, values));

    public static void Fatal(Exception exception, string template, params object[] values) =>
        Write(() => Log.Fatal(exception, template, values));

    public static void Shutdown()
    {
        Write(() => Log.Information("{App} stopped", AppInfo.Name));
        // Called last, after the stop record, so that record reaches the file.
        Log.CloseAndFlush();
    }

    /// <summary>
    /// Swallows only disk and disposal failures; any other exception from logging still propagates.
    /// </summary>
    private static void Write(Action write)
    {
        try
        {
            write();
        }
        catch (Exception ex) when (ex is IOException or ObjectDisposedException)
        {
        }
    }

    /// <summary>Понятный текст для ошибки, которой не ждали.</summary>
    public static string UnexpectedMessage(Exception exception) =>
        "Непредвиденная ошибка: " + exception.Message + ". Подробности в журнале: " + Directory;
}
