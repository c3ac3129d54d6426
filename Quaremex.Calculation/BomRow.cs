using Quaremex.Domain;

namespace Quaremex.Calculation;

/// <summary>Строка дерева спецификации: позиция и потребность в ней на выбранное количество изделий.</summary>
public sealed class BomRow
{
    /// <summary>После замен и опций – то, что реально сюда попало.</summary>
    public required Item Item { get; init; }

    /// <summary>Чем строку задумывали, если вместо этого стоит замена.</summary>
    public required Item Specified { get; init; }

    /// <summary>Как позиция включена в родителя; у корня пусто.</summary>
    public Usage? Usage { get; init; }

    /// <summary>Разрешение замен и аналогов; у корня его нет.</summary>
    public Resolution? Resolution { get; init; }

    /// <summary>
    /// This is 0 at a root and the parent's level plus 1 below it. Expansion stops at MaxDepth.
    /// </summary>
    public int Level { get; init; }

    /// <summary>Разбивка количества; у корня пусто.</summary>
    public QuantityBreakdown? Quantity { get; init; }

    /// <summary>Сколько потребуется на выбранную партию изделий.</summary>
    public decimal TotalQuantity { get; init; }

    public bool IsCycle { get; init; }
    public string? CyclePath { get; init; }

    /// <summary>
    /// This is also true for cycle rows, rows cut at MaxDepth, and rows whose optional children are
    /// all disabled.
    /// </summary>
    public bool IsLeaf => Children.Count == 0;
    public bool IsSubstituted => Resolution?.IsSubstituted ?? false;
    public bool ExcludeFromCost => Usage?.ExcludeFromCost ?? false;
    public bool IsPhantom => Usage?.IsPhantom ?? false;

    /// <summary>Значение столбца; <c>null</c> – значения нет.</summary>
    public decimal? Value(string key) => Values.GetValueOrDefault(key);

    public List<BomRow> Children { get; } = [];

    /// <summary>Заполняется пересчётом снизу вверх.</summary>
    public Dictionary<string, decimal?> Values { get; } = new(StringComparer.Ordinal);

    /// <summary>Ключи столбцов, по которым в строке были пустоты – такая колонка у родителя не ноль, а «нет».</summary>
    public HashSet<string> Incomplete { get; } = new(StringComparer.Ordinal);

    /// <summary>
    /// Yields in pre-order, the same order as CalculationResult.Rows, through nested lazy
    /// iterators.
    /// </summary>
    public IEnumerable<BomRow> DescendantsAndSelf()
    {
        yield return this;
        foreach (var child in Children)
        {
            foreach (var row in child.DescendantsAndSelf())
            {
                yield return row;
            }
        }
    }
}
