// Stand-in for the maker's TalneTra library: only the members Quaremex calls.
using System.Globalization;
using Avalonia.Controls;
using TalneTra.UI.Resources;

namespace TalneTra;

/// <summary>
/// The UI language menu: as in the system, English or Russian. The choice is kept in the settings
/// folder and takes effect at the next start, when the program calls <see cref="ApplySaved"/>.
/// </summary>
public static class LanguageMenu
{
    private const string FileName = "language.txt";

    /// <summary>A menu item with one entry per language; choosing another saves it and calls onChanged.</summary>
    public static MenuItem Create(string settingsDirectory, Func<Task> onChanged)
    {
        var saved = Saved(settingsDirectory);
        var menu = new MenuItem { Header = Strings.Language };
        foreach (var (code, header) in new[]
                 {
                     ("", Strings.LanguageSystem), ("en", Strings.LanguageEnglish), ("ru", Strings.LanguageRussian),
                 })
        {
            var item = new MenuItem
            {
                Header = header,
                ToggleType = MenuItemToggleType.Radio,
                GroupName = "TalneTra.Language",
                IsChecked = code == saved,
            };
            item.Click += async (_, _) =>
            {
                if (code == Saved(settingsDirectory)) return;
                Directory.CreateDirectory(settingsDirectory);
                File.WriteAllText(Path.Combine(settingsDirectory, FileName), code);
                await onChanged();
            };
            menu.Items.Add(item);
        }
        return menu;
    }

    /// <summary>Sets the UI culture to the saved language; with none saved the system's stays.</summary>
    public static void ApplySaved(string settingsDirectory)
    {
        var code = Saved(settingsDirectory);
        if (code.Length == 0) return;
        CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo(code);
    }

    private static string Saved(string settingsDirectory)
    {
        var path = Path.Combine(settingsDirectory, FileName);
        return File.Exists(path) ? File.ReadAllText(path).Trim() : "";
    }
}
