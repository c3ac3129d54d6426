/*
 * Registers two styled properties on the main window that each hold an optional control for the
 * top or bottom of the left panel, with plain property wrappers reading and writing them.
 */
using Avalonia;
using Avalonia.Controls;

using Quaremex.App.Services;
using Quaremex.App.ViewModels;
using Quaremex.Calculation;
using Quaremex.Domain;

namespace Quaremex.App;

public partial class MainWindow : Window, IShellServices
{
	public static readonly StyledProperty<Control?> LeftPanelTopProperty =
		AvaloniaProperty.Register<MainWindow, Control?>(nameof(LeftPanelTop));

	public static readonly StyledProperty<Control?> LeftPanelBottomProperty =
		AvaloniaProperty.Register<MainWindow, Control?>(nameof(LeftPanelBottom));

	public MainWindow()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Because the wrapper goes through GetValue and SetValue, styles and bindings can fill this
	/// slot as well as code.
	/// </summary>
	public Control? LeftPanelTop
	{
		get => GetValue(LeftPanelTopProperty);
		set => SetValue(LeftPanelTopProperty, value);
	}

	public Control? LeftPanelBottom
	{
		get => GetValue(LeftPanelBottomProperty);
		set => SetValue(LeftPanelBottomProperty, value);
	}
}
