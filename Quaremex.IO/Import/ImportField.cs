namespace Quaremex.IO.Import;

/// <summary>The BOM field a spreadsheet column is mapped onto.</summary>
public enum ImportField
{
    /// <summary>The column is not imported.</summary>
    Ignore,
    Code,
    Name,
    Quantity,
    Unit,
    Price,
    Time,
    Kind,
    Position,
    RefDes,
    Scrap,
    Multiple,
    Note,
    /// <summary>A custom catalog column, named by the mapping's column key.</summary>
    Custom,
}
