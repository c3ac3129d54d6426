namespace Quaremex.Domain;

/// <summary>
/// Catalogue entry shared by all its usages; quantities and scrap live on Usage, not here.
/// </summary>
public sealed class Item
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public ItemKind Kind { get; set; } = ItemKind.Part;
    public string Unit { get; set; } = "шт";
    public decimal? Price { get; set; }
    public decimal? TimePerUnit { get; set; }
    public string TimeUnit { get; set; } = "ч";
    public decimal? LabourRate { get; set; }
    public Guid? GroupId { get; set; }
    public string? Note { get; set; }

    /// <summary>
    /// Extra column values keyed by ColumnDefinition.Key with ordinal comparison, matching
    /// FindColumn.
    /// </summary>
    public Dictionary<string, decimal> Values { get; init; } = new(StringComparer.Ordinal);
    public Dictionary<string, string> Texts { get; init; } = new(StringComparer.Ordinal);

    public string? SourceId { get; set; }
    public decimal? StockLength { get; set; }
    public bool CutFromStock { get; set; }

    /// <summary>
    /// Maps the kind to a document section; any unmapped kind, such as Operation, lands in other
    /// products.
    /// </summary>
    public EskdSection Section => Kind switch
    {
        ItemKind.Assembly => EskdSection.Assemblies,
        ItemKind.Part => EskdSection.Parts,
        ItemKind.Standard => EskdSection.StandardProducts,
        ItemKind.Purchased => EskdSection.OtherProducts,
        ItemKind.Material => EskdSection.Materials,
        _ => EskdSection.OtherProducts
    };

    /// <summary>
    /// Falls back to the name alone when the code is blank.
    /// </summary>
    public string Display => string.IsNullOrWhiteSpace(Code) ? Name : $"{Code} {Name}".Trim();

    /// <summary>
    /// Passing an id makes an independent copy under a new identity; dictionaries are copied so
    /// edits do not leak between copies.
    /// </summary>
    public Item Clone(Guid? id = null) => new()
    {
        Id = id ?? Id,
        Code = Code,
        Name = Name,
        Kind = Kind,
        Unit = Unit,
        Price = Price,
        TimePerUnit = TimePerUnit,
        TimeUnit = TimeUnit,
        LabourRate = LabourRate,
        GroupId = GroupId,
        Note = Note,
        Values = new Dictionary<string, decimal>(Values, StringComparer.Ordinal),
        Texts = new Dictionary<string, string>(Texts, StringComparer.Ordinal),
        SourceId = SourceId,
        StockLength = StockLength,
        CutFromStock = CutFromStock
    };
}
