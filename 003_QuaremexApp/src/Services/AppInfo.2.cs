using System.Reflection;
using System.Runtime.InteropServices;
using Quaremex.IO.Projects;

namespace Quaremex.App.Services;

/// <summary>
/// Версия и окружение — для отчёта об ошибке.
/// </summary>
public static class AppInfo
{
    private const string FeedbackFileName = "feedback.json";

    /// <summary>Where feedback goes when no file names another place.</summary>
    private const string GroupInvite = "https://chat.example/join/feedback-group";

    public static string Name => "Quaremex";

    /// <summary>Версия без «+sha» из InformationalVersion.</summary>
    public static string Version =>
        Assembly.GetExecutingAssembly()
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
            .Split('+')[0] ?? "0.0.0";

    /// <summary>
    /// Both descriptions come from the runtime, so the report matches the machine it was made on.
    /// </summary>
    public static string Runtime => RuntimeInformation.FrameworkDescription;

    /// <summary>Где лежит текст лицензии — на диске, рядом с программой.</summary>
    public static string LicensePath =>
        Path.Combine(AppContext.BaseDirectory, "LICENSE.md");

    /// <summary>Есть ли в комплекте рядом файл с лицензией (его может не быть при разработке).</summary>
    public static bool HasLicenseFile => File.Exists(LicensePath);

    public static string OperatingSystem => RuntimeInformation.OSDescription;

    /// <summary>Куда писать о проблеме: адрес из файла в папке сеанса, а без него — группа по умолчанию.</summary>
    public static string FeedbackUrl => FeedbackUrlFrom(SessionStore.Default.Directory) ?? GroupInvite;

    /// <summary>
    /// The link the feedback file in the given directory holds, or null when
    /// there is no file or it cannot be read.
    /// </summary>
    public static string? FeedbackUrlFrom(string directory)
    {
        // An absent file is the ordinary case and yields null without reading anything.
        var file = Path.Combine(directory, FeedbackFileName);
        if (!File.Exists(file)) return null;

        try
        {
            using var document = System.Text.Json.JsonDocument.Parse(File.ReadAllText(file));
            // A missing "url" property, or a non-string value that GetString rejects, must not
            // escape; a blank link counts as no link.
            var url = document.RootElement.TryGetProperty("url", out var value) ? value.GetString() : null;
            // Empty or whitespace-only text falls back to the default group, same as an absent
            // file.
            return string.IsNullOrWhiteSpace(url) ? null : url;
        }
        catch (Exception ex) when (ex is IOException or System.Text.Json.JsonException)
        {
            return null;
        }
    }

    /// <summary>Всё, что составило бы отчёт, и ни байтом больше.</summary>
    public static string SystemInfo =>
        string.Join(Environment.NewLine,
            Name + " " + Version,
            OperatingSystem,
            Runtime,
            "Культура: " + System.Globalization.CultureInfo.CurrentCulture.Name,
            "Дата: " + DateTime.Now.ToString("g", System.Globalization.CultureInfo.CurrentCulture),
            "Журнал: " + AppLog.Directory);
}
