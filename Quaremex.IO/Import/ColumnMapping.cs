namespace Quaremex.IO.Import;

/// <summary>One spreadsheet column bound to a BOM field – or to a custom column by its key.</summary>
public sealed record ColumnMapping(int Index, string Header, ImportField Field, string? ColumnKey = null);
