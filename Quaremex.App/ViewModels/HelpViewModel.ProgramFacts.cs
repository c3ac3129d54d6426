using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Quaremex.App.Services;

namespace Quaremex.App.ViewModels;

/// <summary>Окно справки: где что лежит и откуда берутся числа.</summary>
public partial class HelpViewModel : ObservableObject
{
    /// <summary>Собирает список комбинаций клавиш из таблицы <see cref="AppInfo.Shortcuts"/>.</summary>
    public HelpViewModel()
    {
        foreach (var (keys, what) in AppInfo.Shortcuts)
            Shortcuts.Add(new Shortcut(keys, what));
    }

    /// <summary>Горячие клавиши — по одной на строку со столбцом клавиш.</summary>
    public ObservableCollection<Shortcut> Shortcuts { get; } = [];

    /// <summary>Краткое описание программы для окна «О программе».</summary>
    public string AppDescription => AppInfo.AppDescription;

    /// <summary>Версия, автор, год и срок поддержки одной строкой.</summary>
    public string VersionLine => AppInfo.VersionLine;

    /// <summary>Вопросы, баги и пожелания — туда же, куда и для PkUtils.</summary>
    public string Feedback => AppInfo.FeedbackText;

    /// <summary>Условия распространения коротко.</summary>
    public string LicenseLine => AppInfo.LicenseLine;

    /// <summary>Под какой лицензией распространяется программа.</summary>
    public string LicenseType => AppInfo.LicenseType;

    /// <summary>Есть ли рядом с программой полный текст лицензии.</summary>
    public bool HasLicenseFile => AppInfo.HasLicenseFile;

    /// <summary>Пояснение к тексту лицензии.</summary>
    public string LicenseNote => AppInfo.LicenseNote;

    /// <summary>Сведения о сторонних компонентах.</summary>
    public string ThirdPartyNotice => AppInfo.ThirdPartyNotice;
}

/// <summary>Одна строка таблицы горячих клавиш.</summary>
/// <param name="Keys">Комбинация клавиш.</param>
/// <param name="Action">Что она делает.</param>
public record Shortcut(string Keys, string Action);
