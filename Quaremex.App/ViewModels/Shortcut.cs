namespace Quaremex.App.ViewModels;

/// <summary>
/// A row of the shortcuts list.
/// </summary>
public sealed record Shortcut(string Keys, string Action);
