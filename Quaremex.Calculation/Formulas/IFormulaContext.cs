namespace Quaremex.Calculation.Formulas;

/// <summary>What a formula can see and do while it is being evaluated.</summary>
public interface IFormulaContext
{
    /// <summary>The value a column already holds in the current element, or none while it has not
    /// been filled in yet.</summary>
    /// <param name="name">The column, named by its key.</param>
    decimal? Value(string name);

    /// <summary>The total of a column over the direct parts of the current element.</summary>
    /// <param name="columnKey">The column, named by its key.</param>
    decimal? SumChildren(string columnKey);

    /// <summary>The total of a column over every descendant of the current element.</summary>
    /// <param name="columnKey">The column, named by its key.</param>
    decimal? Rollup(string columnKey);
}
