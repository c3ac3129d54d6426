namespace Quaremex.Domain;

/// <summary>
/// Использование предмета внутри узла:
/// «узел содержит предмет в количестве N».
/// </summary>
public sealed class Usage
{
    /// <summary>Собственный идентификатор использования.</summary>
    public Guid Id { get; init; } = Guid.NewGuid();

    /// <summary>
    /// Parent and item are stored as identifiers only; resolving them is left to IProjectLookup.
    /// </summary>
    public required Guid ParentId { get; set; }
    public required Guid ItemId { get; set; }
    /// <summary>
    /// Defaults describe one piece, matching Units.Piece as the default unit.
    /// </summary>
    public decimal Quantity { get; set; } = 1;
    public string Unit { get; set; } = Units.Piece;

    /// <summary>
    /// Stored as a fraction, so 0.05 means five percent.
    /// </summary>
    public decimal ScrapFraction { get; set; }

    /// <summary>Кратность округления количества; <c>null</c>, когда округлять нечего.</summary>
    public decimal? RoundingMultiple { get; set; }

    /// <summary>Количество на переналадку.</summary>
    public decimal SetupQuantity { get; set; }

    /// <summary>Позиция и позиционное обозначение.</summary>
    public string? Position { get; set; }
    /// <summary>
    /// Position and reference designator are kept as free text with no format check.
    /// </summary>
    public string? RefDes { get; set; }

    public string? Note { get; set; }

    /// <summary>Предмет без собственного обозначения.</summary>
    public bool IsPhantom { get; set; }

    /// <summary>Необязательная позиция.</summary>
    public bool IsOptional { get; set; }
    /// <summary>
    /// Independent of IsOptional; either flag can be set alone.
    /// </summary>
    public bool ExcludeFromCost { get; set; }

    /// <summary>Группа подбора.</summary>
    public Guid? GroupId { get; set; }

    /// <summary>Варианты замены, местные для этого использования.</summary>
    public List<Guid> LocalSubstitutes { get; init; } = [];

    /// <summary>Порядок внутри группы подбора.</summary>
    public int Order { get; set; }

    /// <summary>Копия использования; при заданном <paramref name="id"/> - под этим идентификатором.</summary>
    public Usage Clone(Guid? id = null) => new()
    {
        Id = id ?? Id,
        ParentId = ParentId,
        ItemId = ItemId,
        Quantity = Quantity,
        Unit = Unit,
        ScrapFraction = ScrapFraction,
        RoundingMultiple = RoundingMultiple,
        SetupQuantity = SetupQuantity,
        Position = Position,
        RefDes = RefDes,
        Note = Note,
        IsPhantom = IsPhantom,
        IsOptional = IsOptional,
        ExcludeFromCost = ExcludeFromCost,
        GroupId = GroupId,
        LocalSubstitutes = [.. LocalSubstitutes],
        Order = Order,
    };
}
