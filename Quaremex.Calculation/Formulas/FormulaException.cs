namespace Quaremex.Calculation.Formulas;

/// <summary>Thrown when a formula cannot be parsed or evaluated.</summary>
public sealed class FormulaException : Exception
{
    /// <summary>Create with a message.</summary>
    public FormulaException(string message)
        : base(message)
    {
    }
}
