namespace Quaremex.Calculation.Formulas;

/// <summary>What a formula token is.</summary>
internal enum TokenKind
{
    /// <summary>A number.</summary>
    Number = 0,

    /// <summary>A column identifier or a function name.</summary>
    Identifier = 1,

    /// <summary>An operator or a bracket.</summary>
    Operator = 2,
}
