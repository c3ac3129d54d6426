namespace Quaremex.App.Services;

/// <summary>One choice in a file dialogue: its name and the extensions it offers.</summary>
public sealed record FileFilter(string Name, IReadOnlyList<string> Patterns);
