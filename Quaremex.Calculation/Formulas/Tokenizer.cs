/*
 * Splits a formula string into an ordered list of Token values in one left-to-right pass, skipping
 * whitespace. At each position it tries, in turn, a number, an identifier, a two-character
 * comparison and a one-character operator. Anything else throws FormulaException naming the
 * character. The helpers advance the shared index by ref, so the main loop resumes just past what
 * they consumed.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Quaremex.Calculation.Formulas;

/// <summary>Tokenizes a formula into numbers, identifiers and operators, whitespace aside. Fails
/// on any symbol outside the language, so a stray character cannot silently become part of a
/// formula.</summary>
internal static class Tokenizer
{
    /// <summary>The tokens of a formula, in order.</summary>
    public static List<Token> Tokenize(string formula)
    {
        // Null, empty or whitespace-only input throws instead of yielding an empty list.
        if (string.IsNullOrWhiteSpace(formula))
        {
            throw new FormulaException(Resources.Strings.FormulaEmpty);
        }

        var tokens = new List<Token>();
        var index = 0;
        while (index < formula.Length)
        {
            var character = formula[index];

            if (char.IsWhiteSpace(character))
            {
                index++;
                continue;
            }

            // A leading point starts a number only when a digit follows it, so ".5" is a number,
            // while a lone "." falls through to the error.
            if (char.IsDigit(character) || (character == '.' && index + 1 < formula.Length && char.IsDigit(formula[index + 1])))
            {
                tokens.Add(new Token(TokenKind.Number, ReadNumber(formula, ref index)));
                continue;
            }

            if (char.IsLetter(character) || character == '_')
            {
                tokens.Add(new Token(TokenKind.Identifier, ReadIdentifier(formula, ref index)));
                continue;
            }

            // Pairs are tried before single characters, so "<=" is one token rather than "<" then
            // "=". "<>" and ">=" are also paired, but "=<" yields "=" then "<".
            if (index + 1 < formula.Length
                && ((character == '<' && formula[index + 1] is '=' or '>') || (character == '>' && formula[index + 1] == '=')))
            {
                tokens.Add(new Token(TokenKind.Operator, formula.Substring(index, 2)));
                index += 2;
                continue;
            }

            if (character is '+' or '-' or '*' or '/' or '(' or ')' or ',' or '<' or '>' or '=')
            {
                tokens.Add(new Token(TokenKind.Operator, character.ToString()));
                index++;
                continue;
            }

            throw new FormulaException(string.Format(CultureInfo.CurrentCulture, Resources.Strings.FormulaInvalidSymbol, character));
        }

        return tokens;
    }

    /// <summary>Reads a number: digits with an optional decimal point, the exponent left out.</summary>
    private static string ReadNumber(string formula, ref int index)
    {
        var builder = new System.Text.StringBuilder();
        var hasSeparator = false;

        while (index < formula.Length)
        {
            var character = formula[index];

            if (char.IsDigit(character))
            {
                builder.Append(character);
                index++;
                continue;
            }

            // Only one point is taken, and only before a digit. So "1.2.3" reads "1.2", and ".3"
            // becomes a second number; "5." reads "5", then "." throws.
            if (character == '.' && !hasSeparator && index + 1 < formula.Length && char.IsDigit(formula[index + 1]))
            {
                hasSeparator = true;
                builder.Append('.');
                index++;
                continue;
            }

            // Index is left on the first character not taken, for the main loop to handle.
            break;
        }

        return builder.ToString();
    }

    /// <summary>Reads an identifier: letters, digits and underscores, starting with a letter or an
    /// underscore.</summary>
    private static string ReadIdentifier(string formula, ref int index)
    {
        var start = index;
        // The caller has already checked the first character, so at least one is consumed; "a1_b"
        // is read whole.
        while (index < formula.Length && (char.IsLetterOrDigit(formula[index]) || formula[index] == '_'))
        {
            index++;
        }

        return formula[start..index];
    }
}
