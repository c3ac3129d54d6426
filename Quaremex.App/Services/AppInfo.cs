using System.Globalization;
using System.Reflection;

using TalneTra.Platform.Support;

using Quaremex.App.Resources;
using Quaremex.IO.Projects;

namespace Quaremex.App.Services;

/// <summary>
/// What the program says about itself — its version, its licence, and the
/// machine it is running on.
/// </summary>
public static class AppInfo
{
    /// <summary>
    /// The code the support links are looked up by in the settings folder.
    /// </summary>
    public const string SupportCode = "quaremex";

    /// <summary>
    /// Fixed text, so logs and system info name the program the same way whatever the assembly is
    /// called.
    /// </summary>
    public static string Name => "Quaremex";

    /// <summary>
    /// The release version only: anything after the '+' of the informational
    /// version is left out.
    /// </summary>
    public static string Version =>
        System.Reflection.Assembly.GetExecutingAssembly()
            .GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion.Split('+')[0] ?? "0.0.0";

    /// <summary>The .NET runtime version, e.g. ".NET 10.0.8" — for bug reports.</summary>
    public static string Runtime => System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription;

    /// <summary>
    /// The product's own licence, beside the binaries.
    /// </summary>
    public static string LicensePath => Path.Combine(AppContext.BaseDirectory, "LICENSE.md");

    /// <summary>
    /// Checked again on every read, so a licence file removed while the program runs is noticed
    /// before it is offered.
    /// </summary>
    public static bool HasLicenseFile => File.Exists(LicensePath);

    /// <summary>
    /// The operating system — name, version and architecture, as the runtime
    /// describes it. The line a bug report cannot do without.
    /// </summary>
    public static string OperatingSystem =>
        System.Runtime.InteropServices.RuntimeInformation.OSDescription;

    /// <summary>
    /// The support pages, as recorded in the settings folder for this program.
    /// </summary>
    public static SupportLinks Support =>
        SupportLinks.ReadFrom(SessionStore.Default.Directory, SupportCode);

    /// <summary>
    /// The program, the machine, the culture and clock in force, and where the
    /// log is kept — one line each.
    /// </summary>
    public static string SystemInfo =>
        string.Join(Environment.NewLine,
        [
            Name + " " + Version,
            OperatingSystem,
            Runtime,
            string.Format(CultureInfo.CurrentCulture, Strings.SystemInfoCulture,
                CultureInfo.CurrentCulture.Name),
            string.Format(CultureInfo.CurrentCulture, Strings.SystemInfoDate,
                DateTime.Now.ToString("g", CultureInfo.CurrentCulture)),
            string.Format(CultureInfo.CurrentCulture, Strings.SystemInfoLog,
                AppLog.Directory),
        ]);
}
