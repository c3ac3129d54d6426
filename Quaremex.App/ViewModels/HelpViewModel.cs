using System.Collections.Generic;
using Quaremex.App.Resources;
using Quaremex.App.Services;

namespace Quaremex.App.ViewModels
{
    /// <summary>
    /// À propos and help data for the About window: app + environment
    /// facts, licence and support links, and the keyboard-shortcut table.
    /// Constant once constructed — this is reference, not an editing
    /// surface, so there are no commands and no dirty state.
    /// </summary>
    public sealed class HelpViewModel
    {
        public string Title => $"{AppInfo.Name} {AppInfo.Version}";

        /// <summary>
        /// The middle dot is a fixed separator and is not localized, so it shows unchanged in every
        /// language.
        /// </summary>
        public string Environment => $"{AppInfo.OperatingSystem} · {AppInfo.Runtime}";

        /// <summary>
        /// Recomputed on every read rather than cached. The localized format string may use only
        /// placeholder {0}, because any higher index makes string.Format throw FormatException.
        /// </summary>
        public string LogDirectory => string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
            Strings.HelpLogDirectory, AppLog.Directory);

        public string SupportPageUrl => AppInfo.Support.Page;

        public string LicenseSummary => Strings.LicenseSummary;

        public string LicenseLargeOrganisations => Strings.LicenseLargeOrganisations;

        public bool HasLicenseFile => AppInfo.HasLicenseFile;

        /// <summary>
        /// The same rule as LogDirectory applies: Strings.HelpLicenseFile gets AppInfo.LicensePath
        /// as its single argument {0}.
        /// </summary>
        public string LicenseFileHint => string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
            Strings.HelpLicenseFile, AppInfo.LicensePath);

        public string Copyright => Strings.Copyright;

        /// <summary>
        /// Keyboard shortcuts grouped as the app uses them: copy/paste,
        /// structure, project, and help.
        /// </summary>
        public IReadOnlyList<Shortcut> Shortcuts { get; } =
        [
            new("Ctrl+V", Strings.ShortcutPaste),
            new("Ctrl+I", Strings.ShortcutImport),
            new("Ctrl+Insert", Strings.ShortcutAddSibling),
            new("Ctrl+Shift+Insert", Strings.AddSubAssembly),
            new("Alt+→", Strings.ShortcutDemote),
            new("Alt+←", Strings.ShortcutPromote),
            new("Ctrl+N", Strings.NewProject),
            new("Ctrl+O", Strings.ShortcutOpen),
            new("Ctrl+S", Strings.SaveProject),
            new("Ctrl+Shift+S", Strings.ShortcutSaveAs),
            new("Ctrl+E", Strings.ExportToExcel),
            new("Ctrl+P", Strings.ExportToPdf),
            new("F1", Strings.ShortcutHelp),
        ];
    }
}
