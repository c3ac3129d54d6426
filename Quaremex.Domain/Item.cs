using static Quaremex.Domain.ItemKind;

namespace Quaremex.Domain;

/// <summary>
/// Деталь — не строка состава, а объект справочника. Деталь может входить в состав
/// многократно, поэтому количество и единица измерения живут в связи
/// (<see cref="Usage"/>), а деталь описывает, что такое позиция сама по себе.
/// </summary>
public sealed class Item
{
    /// <summary>
    /// Usages and groups refer to this id. Clone keeps it unless a new one is passed, and copies
    /// Values and Texts into new ordinal dictionaries.
    /// </summary>
    public Guid Id { get; init; } = Guid.NewGuid();

    public string Code { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public ItemKind Kind { get; set; } = Part;

    public string Unit { get; set; } = "шт";

    /// <summary>Цена за единицу измерения.</summary>
    public decimal? Price { get; set; }

    /// <summary>Нормо-часы на единицу.</summary>
    public decimal? TimePerUnit { get; set; }

    public string TimeUnit { get; set; } = "ч";

    /// <summary>
    /// Ставка заполняется только переопределением для конкретной позиции. Иначе
    /// используется общая ставка проекта.
    /// </summary>
    public decimal? LabourRate { get; set; }

    /// <summary>Группа замен, в которую входит деталь.</summary>
    public Guid? GroupId { get; set; }

    public string? Note { get; set; }

    /// <summary>
    /// Значения числовых колонок по <see cref="ColumnDefinition.Key"/>; ключи сравниваются
    /// с учётом регистра.
    /// </summary>
    public Dictionary<string, decimal> Values { get; init; } =
        new(StringComparer.Ordinal);

    /// <summary>Значения текстовых колонок по ключу колонки.</summary>
    public Dictionary<string, string> Texts { get; init; } =
        new(StringComparer.Ordinal);

    public string? SourceId { get; set; }

    /// <summary>Длина заготовки.</summary>
    public decimal? StockLength { get; set; }

    /// <summary>Резать единицы из заготовки длиной <see cref="StockLength"/>.</summary>
    public bool CutFromStock { get; set; }

    /// <summary>
    /// Kinds not listed, such as Work, fall into OtherProducts.
    /// </summary>
    public EskdSection Section =>
        Kind switch
        {
            Assembly => EskdSection.Assemblies,
            Part => EskdSection.Parts,
            Standard => EskdSection.StandardProducts,
            Purchased => EskdSection.OtherProducts,
            Material => EskdSection.Materials,
            _ => EskdSection.OtherProducts,
        };

    /// <summary>
    /// A blank code shows the name alone. Otherwise code and name are joined and trimmed, so an
    /// empty name leaves just the code.
    /// </summary>
    public string Display =>
        string.IsNullOrWhiteSpace(Code) ? Name : $"{Code} {Name}".Trim();

    /// <summary>
    /// Копия детали. <paramref name="id"/> задаёт номер копии; без него копия
    /// получает номер исходной детали.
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
        Values = new(Values, StringComparer.Ordinal),
        Texts = new(Texts, StringComparer.Ordinal),
        SourceId = SourceId,
        StockLength = StockLength,
        CutFromStock = CutFromStock
    };
}
