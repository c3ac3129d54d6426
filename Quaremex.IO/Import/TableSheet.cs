namespace Quaremex.IO.Import;

/// <summary>One sheet of raw cells, blank spacer rows already removed and cells already trimmed at the end.</summary>
public sealed record TableSheet(string Name, IReadOnlyList<IReadOnlyList<string>> Rows);
