/*
 * Pairs each token's kind with its source text for the parser.
 */
namespace Quaremex.Calculation.Formulas;

internal readonly record struct Token(TokenKind Kind, string Text);
