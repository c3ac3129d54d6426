namespace Quaremex.App.Services;

/// <summary>
/// A filter for a file dialog: its name and the patterns it admits.
/// </summary>
public sealed record FileFilter(string Name, IReadOnlyList<string> Patterns);
