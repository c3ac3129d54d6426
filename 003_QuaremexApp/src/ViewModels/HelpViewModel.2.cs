using System.Collections.Generic;
using Quaremex.App.Services;

namespace Quaremex.App.ViewModels;
public sealed class HelpViewModel
{
    /// <summary>
    /// Combines name and version into one heading line, so the help screen needs no separate
    /// version label.
    /// </summary>
    public string Title => $"{AppInfo.Name} {AppInfo.Version}";
    public string Environment => $"{AppInfo.OperatingSystem} · {AppInfo.Runtime}";
    public string LogDirectory => $"Журнал работы: {AppLog.Directory}";
    public string FeedbackUrl => AppInfo.FeedbackUrl;
    public string LicenseSummary =>
        "Программа бесплатна и бессрочна для частных лиц и для организаций численностью до 100 человек, " +
        "включая коммерческое использование. Спецификации, своды, калькуляции и выгрузки принадлежат вам без ограничений и отчислений.";
    public string LicenseLargeOrganisations =>
        "Организациям свыше 100 человек нужна отдельная возмездная лицензия. Первые 30 дней — бесплатно, чтобы оценить программу на своих задачах; об условиях договоримся в группе Max.";
    /// <summary>
    /// Lets the view show LicenseFileHint only when the full licence text is on disk; the hint
    /// string itself is always built.
    /// </summary>
    public bool HasLicenseFile => AppInfo.HasLicenseFile;
    public string LicenseFileHint => $"Полный текст: {AppInfo.LicensePath}";
    public string Copyright => "© 2026 ИП Смирнов Олег Андреевич";
    /// <summary>
    /// Display-only list created once per instance. Entries appear in this order, so edit it here
    /// whenever a key binding changes.
    /// </summary>
    public IReadOnlyList<Shortcut> Shortcuts { get; } = new[]
    {
        new Shortcut("Ctrl+V", "Вставить строки из буфера обмена"),
        new Shortcut("Ctrl+I", "Импорт таблицы из файла"),
        new Shortcut("Ctrl+Insert", "Добавить строку рядом"),
        new Shortcut("Ctrl+Shift+Insert", "Добавить подузел"),
        new Shortcut("Alt+→", "Понизить строку на уровень"),
        new Shortcut("Alt+←", "Повысить строку на уровень"),
        new Shortcut("Ctrl+N", "Новый проект"),
        new Shortcut("Ctrl+O", "Открыть проект"),
        new Shortcut("Ctrl+S", "Сохранить проект"),
        new Shortcut("Ctrl+Shift+S", "Сохранить проект как…"),
        new Shortcut("Ctrl+E", "Экспорт в Excel"),
        new Shortcut("Ctrl+P", "Экспорт в PDF"),
        new Shortcut("F1", "Эта справка"),
    };
}
