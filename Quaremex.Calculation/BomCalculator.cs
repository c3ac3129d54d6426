/*
 * Builds a bill-of-materials tree for chosen products under one scenario and fills every row's
 * column values. Run first orders the columns by formula dependencies, then for each root
 * recursively expands child usages (skipping disabled options, resolving substitutions, flagging
 * duplicates, unit mismatches, cycles and excess depth) and computes quantities. It then evaluates
 * columns bottom-up and rolls up Sum and Rollup columns. Issues, the flat row list, the
 * compiled-formula cache and the missing-value map are instance state that accumulates across
 * calls, and Calculate creates a fresh instance each time.
 */
using System.Globalization;
using Quaremex.Calculation.Formulas;
using Quaremex.Domain;

namespace Quaremex.Calculation;

/// <summary>
/// Считает спецификацию. Один калькулятор – один сценарий; если нужно сравнить два, считают два.
/// </summary>
public sealed class BomCalculator
{
    /// <summary>Защита от переполнения стека: дальше этой глубины детали уже из-за опечатки.</summary>
    public const int MaxDepth = 64;

    private readonly BomProject project;
    private readonly ProjectIndex index;
    private readonly Scenario scenario;
    /// <summary>
    /// Collected during ordering, expansion and evaluation, then handed to the result unchanged.
    /// </summary>
    private readonly List<Issue> issues = [];
    /// <summary>
    /// Depth-first pre-order: each row is added before its children are expanded.
    /// </summary>
    private readonly List<BomRow> flat = [];
    /// <summary>
    /// Keyed by column key. A null entry records a formula that failed to compile, so it is neither
    /// recompiled nor reported again.
    /// </summary>
    private readonly Dictionary<string, FormulaEvaluator?> compiled = new(StringComparer.Ordinal);

    // Каких значений не хватило для каждого столбца: по ним потом одно общее замечание.
    private readonly Dictionary<string, List<string>> missing = new(StringComparer.Ordinal);
    /// <summary>
    /// Filled by OrderColumns at the start of Run. Compute depends on it, so columns are evaluated
    /// in dependency order.
    /// </summary>
    private List<ColumnDefinition> ordered = [];

    public BomCalculator(BomProject project, Scenario? scenario = null)
    {
        ArgumentNullException.ThrowIfNull(project);
        this.project = project;
        // With no scenario given, the project's active scenario is used.
        this.scenario = scenario ?? project.ActiveScenario;
        index = new ProjectIndex(project);
    }

    public static CalculationResult Calculate(BomProject project, Scenario? scenario = null) =>
        new BomCalculator(project, scenario).Run(null);

    /// <summary>
    /// A null or empty productIds means all project roots. Ids that FindItem does not resolve to an
    /// Item are dropped by OfType without an issue.
    /// </summary>
    public CalculationResult Run(IReadOnlyList<Guid>? productIds)
    {
        ordered = OrderColumns();
        var roots = new List<BomRow>();
        foreach (var item in productIds is { Count: > 0 }
            ? productIds.Select(index.FindItem).OfType<Item>().ToList()
            : project.Roots().ToList())
        {
            // The root's total is the scenario batch, so every descendant quantity is scaled by
            // it. Usage, Resolution and Quantity stay null for roots.
            var row = new BomRow
            {
                Item = item,
                Specified = item,
                Level = 0,
                TotalQuantity = scenario.Batch,
            };
            flat.Add(row);
            // The path starts with the root id, so a descendant that refers back to the root is
            // caught as a cycle.
            Expand(row, [item.Id]);
            // Runs only after the whole tree under this root exists, because rollups read child
            // values.
            Compute(row);
            roots.Add(row);
        }

        // Called after all roots, so each column gets one warning covering every root.
        ReportMissing();
        var summary = SummaryBuilder.Build(roots);
        var cost = CostCalculator.Compute(project, roots);
        return new CalculationResult { Roots = roots, Rows = flat, Summary = summary, Cost = cost, Issues = issues };
    }

    private void Expand(BomRow parent, HashSet<Guid> path)
    {
        // Roots are level 0. A row at level 64 keeps no children and stays a leaf.
        if (parent.Level >= MaxDepth)
        {
            issues.Add(new Issue(
                IssueKind.DepthExceeded,
                IssueSeverity.Error,
                string.Format(CultureInfo.CurrentCulture, Resources.Strings.DepthExceeded, MaxDepth, parent.Item.Display),
                parent.Item.Display,
                parent.Item.Id));
            return;
        }

        // Повторная позиция в одном узле: оставляем первую строку, сообщаем о дубле.
        var used = new Dictionary<Guid, Usage>();
        // Duplicates are keyed by the effective item after substitution, so two different usages
        // resolved to the same item also count. The warning does not stop the second row from
        // being added below.
        foreach (var usage in index.Children(parent.Item.Id))
        {
            // An optional usage is included only when the scenario lists its usage id.
            if (usage.IsOptional && !scenario.EnabledOptionalUsages.Contains(usage.Id))
            {
                continue;
            }

            Resolution resolution;
            try
            {
                resolution = SubstitutionResolver.Resolve(index, usage, scenario);
            }
            catch (InvalidOperationException)
            {
                // Сломанная ссылка в файле: калькулятор не падает, а сообщает о ней.
                issues.Add(new Issue(IssueKind.MissingItem, IssueSeverity.Error, string.Format(CultureInfo.CurrentCulture, Resources.Strings.RowWithoutItem, parent.Item.Display), parent.Item.Display, parent.Item.Id, usage.Id));
                continue;
            }

            // The first usage of an item is stored. Later ones only raise a warning and fall
            // through to build their row.
            if (used.TryGetValue(resolution.Effective.Id, out var first))
            {
                issues.Add(new Issue(
                    IssueKind.DuplicateLine,
                    IssueSeverity.Warning,
                    string.Format(CultureInfo.CurrentCulture, Resources.Strings.DuplicateInAssembly, resolution.Effective.Display, parent.Item.Display),
                    resolution.Effective.Display,
                    resolution.Effective.Id,
                    usage.Id));
            }
            else
            {
                used[resolution.Effective.Id] = usage;
            }

            // Единицы несовместимы – разные классы (кг и шт), пересчитывать нельзя, иначе в спецификации встретится метр винта.
            if (!string.Equals(usage.Unit, resolution.Effective.Unit, StringComparison.OrdinalIgnoreCase) &&
                !Units.AreCompatible(usage.Unit, resolution.Effective.Unit))
            {
                issues.Add(new Issue(
                    IssueKind.UnitMismatch,
                    IssueSeverity.Warning,
                    string.Format(CultureInfo.CurrentCulture, Resources.Strings.IncompatibleUnits, resolution.Effective.Display, usage.Unit, resolution.Effective.Unit),
                    resolution.Effective.Display,
                    resolution.Effective.Id,
                    usage.Id));
            }

            // The child's Required quantity becomes its TotalQuantity, which in turn is the parent
            // total for its own children.
            var quantity = QuantityMath.Compute(usage, resolution.Factor, resolution.Effective.Unit, parent.TotalQuantity);
            // Only the current root-to-parent chain is checked. A child whose effective item is
            // already on that chain is a cycle.
            var cycle = path.Contains(resolution.Effective.Id);
            var child = new BomRow
            {
                Item = resolution.Effective,
                Specified = resolution.Specified,
                Usage = usage,
                Resolution = resolution,
                Level = parent.Level + 1,
                Quantity = quantity,
                TotalQuantity = quantity.Required,
                IsCycle = cycle,
                CyclePath = cycle ? $"{parent.Item.Display} → {resolution.Effective.Display}" : null,
            };
            parent.Children.Add(child);
            flat.Add(child);

            // A cycle row stays in the tree as a leaf and is not expanded, which keeps the
            // recursion finite.
            if (cycle)
            {
                issues.Add(new Issue(IssueKind.Cycle, IssueSeverity.Error, string.Format(CultureInfo.CurrentCulture, Resources.Strings.Cycle, child.CyclePath), resolution.Effective.Display, resolution.Effective.Id, usage.Id));
                continue;
            }

            // В путь кладём только цепочку до текущего корня, а не вообще все посещённые узлы:
            // один покупной винт в сотне узлов – не цикл и не должен помечаться красным.
            path.Add(resolution.Effective.Id);
            // Removing the id after recursion restores the path for siblings. For A→B→C plus A→C,
            // the second C sees path {A} and is not a cycle.
            Expand(child, path);
            path.Remove(resolution.Effective.Id);
        }
    }

    /// <summary>
    /// Post-order: children are computed first, so rollups and SumChildren see their finished
    /// values.
    /// </summary>
    private void Compute(BomRow row)
    {
        foreach (var child in row.Children)
        {
            Compute(child);
        }

        // Порядок по зависимостям: формула, опирающаяся на другую формулу, считается после неё.
        foreach (var column in ordered)
        {
            // Values is filled column by column, so a formula can read columns placed before it
            // through RowContext.
            row.Values[column.Key] = Evaluate(row, column);
        }

        // Свёртки – последними: им нужны значения самой строки.
        foreach (var column in ordered.Where(candidate => candidate.Aggregate is Aggregation.Sum or Aggregation.Rollup))
        {
            // Overwrites the row's own value with own plus the children's values.
            ApplyRollup(row, column);
        }
    }

    private decimal? Evaluate(BomRow row, ColumnDefinition column)
    {
        // Пустое значение остаётся пустым, если столбец не велит считать его нулём.
        if (column.IsComputed)
        {
            var evaluator = Compile(column);
            if (evaluator is null)
            {
                return null;
            }

            try
            {
                // An evaluation error yields null for this row and is reported once per column.
                return evaluator.Evaluate(new RowContext(this, row));
            }
            catch (FormulaException exception)
            {
                Report(column, exception.Message);
                return null;
            }
        }

        // Non-formula columns take the item's price, time in hours, or custom value by key.
        // EmptyAsZero turns an absent value into 0.
        return RawValue(row.Item, column) ?? (column.EmptyAsZero ? 0 : null);
    }

    /// <summary>Значение столбца у карточки, с пересчётом единиц для столбца времени.</summary>
    private static decimal? RawValue(Item item, ColumnDefinition column) => column.Key switch
    {
        ColumnDefinition.PriceKey => item.Price,
        ColumnDefinition.TimeKey => TimeInHours(item),
        _ => item.Values.TryGetValue(column.Key, out var value) ? value : null,
    };

    /// <summary>Время, нормированное на узел, – в часах: нормо-час – час, это отраслевой стандарт.</summary>
    private static decimal? TimeInHours(Item item) =>
        item.TimePerUnit is not { } raw
            ? null
            : Units.AreCompatible(item.TimeUnit, "ч") ? Units.Convert(raw, item.TimeUnit, "ч") : raw;

    private void ApplyRollup(BomRow row, ColumnDefinition column)
    {
        var own = row.Values.GetValueOrDefault(column.Key);
        // A leaf keeps its own value. A gap is recorded unless the column treats empty as zero or
        // the leaf does not need it.
        if (row.IsLeaf)
        {
            if (own is null && !column.EmptyAsZero && !NotApplicable(row, column))
            {
                row.Incomplete.Add(column.Key);
                Remember(column, row.Item.Display);
            }

            return;
        }

        // Example: own 2, children 3 and null, EmptyAsZero false gives total 5 marked incomplete.
        // With EmptyAsZero true it is 5 and complete, unless a child was itself incomplete.
        var total = own ?? 0m;
        var gap = false;
        foreach (var child in row.Children)
        {
            // Incompleteness propagates upward even when the child holds a number.
            if (child.Incomplete.Contains(column.Key))
            {
                gap = true;
            }

            var value = child.Values.GetValueOrDefault(column.Key);
            if (value is null)
            {
                if (!column.EmptyAsZero)
                {
                    gap = true;
                }

                continue;
            }

            total += value.Value;
        }

        row.Values[column.Key] = total;
        if (gap)
        {
            row.Incomplete.Add(column.Key);
        }
    }

    /// <summary>
    /// Лист, которому столбец не нужен: пустота в нём – не «неполные данные».
    /// </summary>
    private static bool NotApplicable(BomRow row, ColumnDefinition column) => column.Type switch
    {
        ColumnType.Time => row.Item.Kind == ItemKind.Assembly && row.Item.TimePerUnit is > 0,
        ColumnType.Money => row.Item.Kind is ItemKind.Assembly or ItemKind.Work,
        _ => false,
    };

    private FormulaEvaluator? Compile(ColumnDefinition column)
    {
        // A cached null is returned as is, so a broken formula is tried only once.
        if (compiled.TryGetValue(column.Key, out var cached))
        {
            return cached;
        }

        try
        {
            var evaluator = FormulaEvaluator.Compile(column.Formula);
            compiled[column.Key] = evaluator;
            return evaluator;
        }
        catch (FormulaException exception)
        {
            compiled[column.Key] = null;
            Report(column, exception.Message);
            return null;
        }
    }

    private void Report(ColumnDefinition column, string message)
    {
        // Only one BrokenFormula issue per column name is kept, whichever of compile, evaluation
        // or ordering raised it first.
        if (issues.Any(issue => issue.Kind == IssueKind.BrokenFormula && issue.Subject == column.Name))
        {
            return;
        }

        issues.Add(new Issue(IssueKind.BrokenFormula, IssueSeverity.Error, string.Format(CultureInfo.CurrentCulture, Resources.Strings.ColumnMessage, column.Name, message), column.Name));
    }

    private void Remember(ColumnDefinition column, string subject)
    {
        // Per column, the distinct item display names whose leaf value was missing.
        if (!missing.TryGetValue(column.Key, out var subjects))
        {
            subjects = [];
            missing[column.Key] = subjects;
        }

        if (!subjects.Contains(subject))
        {
            subjects.Add(subject);
        }
    }

    private void ReportMissing()
    {
        foreach (var (columnKey, subjects) in missing)
        {
            // If the key no longer names a project column, the key itself is shown.
            var column = project.FindColumn(columnKey);
            // Пять имён вместо сотни, остальное – счётом: замечание читается, а не листается.
            var sample = string.Join(", ", subjects.Take(5));
            // With 8 names, the first 5 are listed and AndMore receives 3.
            var more = subjects.Count > 5 ? string.Format(CultureInfo.CurrentCulture, Resources.Strings.AndMore, subjects.Count - 5) : string.Empty;
            issues.Add(new Issue(
                IssueKind.MissingValue,
                IssueSeverity.Warning,
                string.Format(CultureInfo.CurrentCulture, Resources.Strings.MissingValues, column?.Name ?? columnKey, subjects.Count, sample, more),
                column?.Name ?? columnKey));
        }
    }

    /// <summary>
    /// Столбцы считаются не в порядке массива, а по зависимостям: формула может складываться из другой формулы,
    /// и тогда её значение от порядка не зависит. Столбцы без формул заполняются первыми.
    /// </summary>
    private List<ColumnDefinition> OrderColumns()
    {
        var values = project.Columns.Where(column => !column.IsComputed).ToList();
        var formulas = project.Columns.Where(column => column.IsComputed).ToList();
        // Placed keys are compared ignoring case, while row Values use ordinal keys.
        var placed = values.Select(column => column.Key).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var progressing = true;

        // Repeats passes until a pass places nothing. Example: C=A+B, B=A*2 with A a value column.
        // In pass 1, C waits and B is placed; in pass 2, C is placed.
        while (formulas.Count > 0 && progressing)
        {
            progressing = false;
            foreach (var column in formulas.ToList())
            {
                // Ссылка не на столбец проекта порядку не мешает.
                var references = Compile(column)?.References ?? [];
                if (references.All(reference => placed.Contains(reference) ||
                                                    project.Columns.All(candidate => !string.Equals(candidate.Key, reference, StringComparison.OrdinalIgnoreCase))))
                {
                    values.Add(column);
                    placed.Add(column.Key);
                    formulas.Remove(column);
                    progressing = true;
                }
            }
        }

        // То, что не встало, ссылается друг на друга: считать нечем, заполним пустотой и скажем об этом.
        foreach (var column in formulas)
        {
            // These columns are left out of the returned order, so they are never evaluated for
            // any row.
            issues.Add(new Issue(IssueKind.BrokenFormula, IssueSeverity.Error, string.Format(CultureInfo.CurrentCulture, Resources.Strings.ColumnSelfReference, column.Name), column.Name));
        }

        return values;
    }

    /// <summary>Область видимости формулы для одной строки дерева.</summary>
    private sealed class RowContext(BomCalculator calculator, BomRow row) : IFormulaContext
    {
        /// <summary>
        /// Built-in names are matched ignoring case. Other names read the row's already computed
        /// value by exact key, then the item's raw value for a project column. QTY is 1 for roots.
        /// LABOUR_RATE prefers the item's rate over the project's.
        /// </summary>
        public decimal? Value(string name) => name.ToUpperInvariant() switch
        {
            "QTY_TOTAL" => row.TotalQuantity,
            "QTY" => row.Usage?.Quantity ?? 1,
            "LEVEL" => row.Level,
            "IS_LEAF" => row.IsLeaf ? 1 : 0,
            "BATCH" => calculator.scenario.Batch,
            "LABOUR_RATE" => row.Item.LabourRate ?? calculator.project.Costing.LabourRate,
            _ when row.Values.TryGetValue(name, out var value) => value,
            _ => calculator.project.FindColumn(name) is { } column
                ? RawValue(row.Item, column)
                : null,
        };

        public decimal? SumChildren(string columnKey)
        {
            // A leaf returns null, which lets Rollup fall back to the row's own value.
            if (row.Children.Count == 0)
            {
                return null;
            }

            var total = 0m;
            foreach (var child in row.Children)
            {
                // Missing child values count as 0 here and mark nothing incomplete, unlike
                // ApplyRollup.
                total += child.Values.GetValueOrDefault(columnKey) ?? 0m;
            }

            return total;
        }

        /// <summary>Сумма по потомкам; у листа – собственное значение строки.</summary>
        public decimal? Rollup(string columnKey) => SumChildren(columnKey) ?? Value(columnKey);
    }
}
