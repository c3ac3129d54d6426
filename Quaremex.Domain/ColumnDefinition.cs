/*
 * Describes one tree column: its key, display name, value type, unit, precision, aggregation and
 * optional formula. A column counts as computed exactly when Formula holds non-whitespace text;
 * otherwise its values are entered per item. Builtin yields four columns: two input columns, price
 * and time, hidden from the tree, and two computed columns rolled up through the tree that
 * multiply those inputs by QTY_TOTAL. Clone copies every property, and since all of them are value
 * types or strings, the copy shares no mutable state with the source.
 */
namespace Quaremex.Domain;

/// <summary>
/// Определение колонки дерева: встроенной (ключи базовых полей <see cref="Item"/>)
/// или пользовательской.
/// </summary>
public sealed class ColumnDefinition
{
    /// <summary>
    /// These keys are the names the built-in formulas use, as in "price * QTY_TOTAL", and
    /// DefaultNames maps them to resource names, so renaming one breaks both.
    /// </summary>
    public const string PriceKey = "price";
    public const string TimeKey = "time";
    public const string AmountKey = "amount";
    public const string LabourKey = "labour";

    /// <summary>
    /// Init-only and compared ordinally by FindColumn, so "Price" and "price" are different
    /// columns.
    /// </summary>
    public required string Key { get; init; }

    public string Name { get; set; } = string.Empty;

    public ColumnType Type { get; set; } = ColumnType.Number;

    public string? Unit { get; set; }

    /// <summary>
    /// Number of decimal places, two unless set.
    /// </summary>
    public int Precision { get; set; } = 2;

    public Aggregation Aggregate { get; set; } = Aggregation.None;

    /// <summary>Выражение по <c>FormulaEvaluator</c>; пусто для пользовательской колонки.</summary>
    public string? Formula { get; set; }

    /// <summary>Пустая ячейка считается нулём, без ошибки.</summary>
    public bool EmptyAsZero { get; set; }

    public bool ShowInTree { get; set; } = true;

    public bool ShowInSummary { get; set; } = true;

    /// <summary>
    /// Set only by Builtin here; Clone carries it over, so copied built-ins stay built-in.
    /// </summary>
    public bool IsBuiltIn { get; set; }

    public bool IsComputed => !string.IsNullOrWhiteSpace(Formula);

    public ColumnDefinition Clone() =>
        new()
        {
            Key = Key,
            Name = Name,
            Type = Type,
            Unit = Unit,
            Precision = Precision,
            Aggregate = Aggregate,
            Formula = Formula,
            EmptyAsZero = EmptyAsZero,
            ShowInTree = ShowInTree,
            ShowInSummary = ShowInSummary,
            IsBuiltIn = IsBuiltIn
        };

    /// <summary>Базовые поля: название показываем локализованным, а сохраняем по ключу.</summary>
    public static IEnumerable<ColumnDefinition> Builtin() =>
        [
            new ColumnDefinition
            {
                // The price and time inputs are hidden in the tree but still shown in the summary
                // by default, while amount and labour are shown in both and use Rollup
                // aggregation.
                Key = PriceKey,
                Name = Resources.Strings.ColumnPrice,
                Type = ColumnType.Money,
                Precision = 2,
                Aggregate = Aggregation.None,
                ShowInTree = false,
                IsBuiltIn = true
            },
            new ColumnDefinition
            {
                Key = AmountKey,
                Name = Resources.Strings.ColumnAmount,
                Type = ColumnType.Money,
                Precision = 2,
                Aggregate = Aggregation.Rollup,
                Formula = "price * QTY_TOTAL",
                IsBuiltIn = true
            },
            new ColumnDefinition
            {
                Key = TimeKey,
                Name = Resources.Strings.ColumnTime,
                Type = ColumnType.Time,
                Unit = "ч",
                Precision = 2,
                Aggregate = Aggregation.None,
                ShowInTree = false,
                IsBuiltIn = true
            },
            new ColumnDefinition
            {
                Key = LabourKey,
                Name = Resources.Strings.ColumnLabour,
                Type = ColumnType.Time,
                Unit = "ч",
                Precision = 2,
                Aggregate = Aggregation.Rollup,
                Formula = "time * QTY_TOTAL",
                IsBuiltIn = true
            },
        ];
}
