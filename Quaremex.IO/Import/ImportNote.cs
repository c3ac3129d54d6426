namespace Quaremex.IO.Import;

/// <summary>A remark about one spreadsheet row (counted from one), returned beside the import.</summary>
public sealed record ImportNote(int Row, string Message);
