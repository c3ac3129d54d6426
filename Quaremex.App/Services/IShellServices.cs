using System.Collections.Generic;
using System.Threading.Tasks;

namespace Quaremex.App.Services;

/// <summary>
/// The handful of things the app needs from the shell around an Avalonia window:
/// the clipboard and native file / message dialogs.
/// </summary>
public interface IShellServices
{
	/// <summary>The system clipboard's text, or null when it holds none.</summary>
	Task<string?> ReadClipboardTextAsync();

	/// <summary>Puts <paramref name="text"/> on the system clipboard.</summary>
	Task WriteClipboardTextAsync( string text );

	/// <summary>
	/// Asks for a file to open. Returns the path of the file this window
	/// should display, or null when cancelled.
	/// </summary>
	Task<string?> PickFileToOpenAsync( string title, IReadOnlyList<FileFilter> filters );

	/// <summary>
	/// Asks for a destination to save/export to. Returns the chosen path, or
	/// null when cancelled.
	/// </summary>
	Task<string?> PickFileToSaveAsync( string title, string suggestedName, IReadOnlyList<FileFilter> filters );

	/// <summary>
	/// Shows the import wizard for a chosen file. Returns the resulting
	/// request, or null when cancelled.
	/// </summary>
	Task<ImportChoice?> ShowImportWizardAsync( string fileName, IReadOnlyList<Quaremex.IO.Import.TableSheet> sheets );

	/// <summary>
	/// Asks a yes/no question under the given title. The bool carries the user's answer, unlike the
	/// picker methods, which use null for cancel. Callers should await it before acting.
	/// </summary>
	Task<bool> ConfirmAsync( string title, string message );

	/// <summary>
	/// Shows an informational message under the given title. It returns no result, so callers only
	/// await completion.
	/// </summary>
	Task ShowMessageAsync( string title, string message );

	/// <summary>
	/// Launches a fresh instance of this app on <paramref name="executable"/>
	/// and lets this one exit.
	/// </summary>
	void Restart( string executable );

	/// <summary>Reveals <paramref name="path"/> in its containing folder.</summary>
	void RevealFile( string path );
}
