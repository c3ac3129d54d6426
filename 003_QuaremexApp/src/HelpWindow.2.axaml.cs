using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Serilog;
using Quaremex.App.Services;

namespace Quaremex.App;

/// <summary>
/// Окно справки: что делает программа, откуда брать числа и какие данные куда уходят.
/// </summary>
public partial class HelpWindow : Window
{
    public HelpWindow()
    {
        InitializeComponent();
        DataContext = new ViewModels.HelpViewModel();
    }

    /// <summary>Закрывает окно.</summary>
    private void OnClose(object? sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// Кладёт в буфер обмена сведения о системе — их удобнее отправить с сообщением об ошибке.
    /// </summary>
    private async void OnCopySystemInfo(object? sender, RoutedEventArgs e)
    {
        try
        {
            var clipboard = GetTopLevel(this)?.Clipboard;
            if (clipboard is not null)
                await clipboard.SetTextAsync(AppInfo.SystemInfo);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Could not copy the system info to the clipboard");
        }
    }

    /// <summary>Открывает полный текст лицензии в программе по умолчанию.</summary>
    private void OnOpenLicense(object? sender, RoutedEventArgs e)
    {
        try
        {
            Process.Start(new ProcessStartInfo(AppInfo.LicensePath) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            AppLog.Warning(ex, "Could not open the licence file");
        }
    }

    /// <summary>Открывает группу с обратной связью в браузере.</summary>
    private void OnOpenFeedback(object? sender, RoutedEventArgs e)
    {
        try
        {
            Process.Start(new ProcessStartInfo(AppInfo.FeedbackUrl) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            AppLog.Warning(ex, "Could not open the feedback link");
        }
    }
}
