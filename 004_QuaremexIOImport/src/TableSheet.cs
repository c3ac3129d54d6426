namespace Quaremex.IO.Import;

/// <summary>One sheet of raw cells, blank spacer rows already removed and cells already trimmed.</summary>
public sealed record TableSheet(string Name, IReadOnlyList<IReadOnlyList<string>> Rows);
