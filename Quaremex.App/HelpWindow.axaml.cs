/*
 * Code-behind for the help window, which loads its XAML, binds a HelpViewModel, and handles the
 * window's buttons. The handlers close the window, copy system information to the clipboard, or
 * pass the licence path or a support link to the operating system shell. Each failure is caught
 * and logged, so a failed action leaves the window open and usable.
 */
using System;
using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Quaremex.App.Resources;
using Quaremex.App.Services;
using Quaremex.App.ViewModels;

namespace Quaremex.App;

/// <summary>
/// Static help and reference for the application: how structures work, what the columns and checks mean, the
/// intake and output workflow, and the keyboard shortcuts.
/// </summary>
public partial class HelpWindow : Window
{
    public HelpWindow()
    {
        InitializeComponent();
        DataContext = new HelpViewModel();
    }

    private void OnClose(object? sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// This is an async void event handler, so the catch below is what keeps a clipboard failure
    /// from escaping.
    /// </summary>
    private async void OnCopySystemInfo(object? sender, RoutedEventArgs e)
    {
        try
        {
            // If there is no top level or clipboard, the copy is skipped and nothing is logged.
            var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
            if (clipboard is not null)
            {
                await clipboard.SetTextAsync(AppInfo.SystemInfo);
            }
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Could not copy the system info to the clipboard");
        }
    }

    private void OnOpenLicense(object? sender, RoutedEventArgs e)
    {
        try
        {
            // UseShellExecute makes the shell open the path with its associated program instead of
            // running it as an executable.
            Process.Start(new ProcessStartInfo(AppInfo.LicensePath) { UseShellExecute = true });
        }
        catch (Exception exception)
        {
            AppLog.Warning(exception, "Could not open the licence file");
        }
    }

    private void OnWriteInMax(object? sender, RoutedEventArgs e) => OpenSupport(AppInfo.Support.Max);

    private void OnWriteInTelegram(object? sender, RoutedEventArgs e) => OpenSupport(AppInfo.Support.Telegram);

    private void OnOpenSupportPage(object? sender, RoutedEventArgs e) => OpenSupport(AppInfo.Support.Page);

    /// <summary>
    /// All three support handlers share this helper, so a link that fails to open is logged rather
    /// than thrown.
    /// </summary>
    private static void OpenSupport(string url)
    {
        try
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception exception)
        {
            AppLog.Warning(exception, "Could not open the support link");
        }
    }
}
