/*
 * A recursive-descent parser that computes a nullable decimal while it reads a token list, with no
 * tree built in between. Compile tokenizes the text, collects names into References and does one
 * trial parse, so syntax errors surface before any row is seen. Evaluate then parses the same
 * tokens again for each row. Precedence runs from ParseComparison through ParseAdditive,
 * ParseMultiplicative and ParseUnary down to ParsePrimary, with ParseCall and Apply handling
 * functions. All of these share the position cursor and the current context held on the instance.
 * Empty values propagate: arithmetic, comparisons and most functions return empty when an operand
 * is empty.
 */
using System.Globalization;
using Quaremex.Calculation.Resources;

namespace Quaremex.Calculation.Formulas;

/// <summary>
/// Evaluates a formula: <c>a * b / c</c>, <c>if(len > 0, len, 1)</c>,
/// <c>min</c>/<c>max</c>, <c>round</c>, <c>sum_children(Column)</c>, <c>rollup(Column)</c> and comparisons.
/// Names are resolved through the row context.
/// </summary>
public sealed class FormulaEvaluator
{
    /// <summary>
    /// Filled once at construction and only read afterwards; every parse walks it from index 0.
    /// </summary>
    private readonly List<Token> tokens;
    /// <summary>
    /// Cursor shared by all parse methods, which consume tokens by advancing it; Evaluate and
    /// EnsureParses reset it to 0 before parsing.
    /// </summary>
    private int position;
    /// <summary>
    /// Replaced on each Evaluate call and read by ParsePrimary and ParseCall, so one instance
    /// evaluates one row at a time.
    /// </summary>
    private IFormulaContext context = EmptyContext.Instance;

    private FormulaEvaluator(List<Token> tokens)
    {
        this.tokens = tokens;
    }

    /// <summary>The names this formula refers to.</summary>
    public IReadOnlyCollection<string> References { get; private set; } = Array.Empty<string>();

    /// <summary>Parse a formula in advance, without evaluating it.</summary>
    public static FormulaEvaluator Compile(string formula)
    {
        var evaluator = new FormulaEvaluator(Tokenizer.Tokenize(formula));
        // Parsing here means a malformed formula throws FormulaException from Compile rather than
        // on the first row.
        evaluator.EnsureParses();
        return evaluator;
    }

    /// <summary>Evaluate the formula against a row context.</summary>
    public decimal? Evaluate(IFormulaContext rowContext)
    {
        // Both fields are overwritten, so an earlier call leaves nothing behind; the token list is
        // parsed again from the start for each row.
        context = rowContext;
        position = 0;
        var result = ParseComparison();
        // Leftover tokens mean the top-level parse stopped early, for example at the second '<' in
        // 'a < b < c', because comparisons do not chain.
        if (position < tokens.Count)
        {
            throw new FormulaException(
                string.Format(CultureInfo.CurrentCulture, Strings.FormulaExtraSymbol, tokens[position].Text));
        }

        return result;
    }

    private void EnsureParses()
    {
        // Every identifier token is collected, including function names such as if or round and
        // the column keys inside sum_children, compared case-insensitively.
        var references = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var token in tokens)
        {
            if (token.Kind == TokenKind.Identifier)
            {
                references.Add(token.Text);
            }
        }

        References = references;

        // The trial parse reads every name and aggregate as empty, so no row is needed and a
        // division by a name is not taken for a division by zero.
        context = EmptyContext.Instance;
        position = 0;
        // Only thrown exceptions matter here and the value is discarded; a literal division such
        // as 1/(2-2) still throws, because numbers do not come from the context.
        ParseComparison();
        if (position < tokens.Count)
        {
            throw new FormulaException(
                string.Format(CultureInfo.CurrentCulture, Strings.FormulaExtraSymbol, tokens[position].Text));
        }
    }

    /// <summary>
    /// Lowest precedence level: at most one comparison, giving 1 for true and 0 for false so the
    /// result can feed if() or arithmetic; 3 &gt;= 2 gives 1.
    /// </summary>
    private decimal? ParseComparison()
    {
        var left = ParseAdditive();
        if (position >= tokens.Count || tokens[position].Kind != TokenKind.Operator)
        {
            return left;
        }

        var operation = tokens[position].Text;
        // Any other operator, such as ')' or ',', belongs to an enclosing construct and is left
        // for the caller to consume.
        if (operation is not ("<" or ">" or "<=" or ">=" or "=" or "<>"))
        {
            return left;
        }

        position++;
        var right = ParseAdditive();
        // A comparison with an empty side is empty, not false.
        if (left is null || right is null)
        {
            return null;
        }

        var result = operation switch
        {
            "<" => left < right,
            ">" => left > right,
            "<=" => left <= right,
            ">=" => left >= right,
            "=" => left == right,
            _ => left != right,
        };

        return result ? 1m : 0m;
    }

    private decimal? ParseAdditive()
    {
        var left = ParseMultiplicative();
        // Left-associative loop: 10 - 3 - 2 is read as (10 - 3) - 2 and gives 5.
        while (position < tokens.Count
               && tokens[position].Kind == TokenKind.Operator
               && tokens[position].Text is "+" or "-")
        {
            var operation = tokens[position++].Text;
            var right = ParseMultiplicative();
            // Once either side is empty the running result stays empty, but the remaining terms
            // are still parsed so the cursor moves past them.
            left = left is null || right is null
                ? null
                : operation == "+" ? left + right : left - right;
        }

        return left;
    }

    private decimal? ParseMultiplicative()
    {
        var left = ParseUnary();
        while (position < tokens.Count
               && tokens[position].Kind == TokenKind.Operator
               && tokens[position].Text is "*" or "/")
        {
            var operation = tokens[position++].Text;
            var right = ParseUnary();
            // An empty operand skips the zero check, so a / b with b empty yields empty rather
            // than an error; continue keeps consuming the remaining factors.
            if (left is null || right is null)
            {
                left = null;
                continue;
            }

            if (operation == "/")
            {
                // Checked before dividing so the caller gets a FormulaException with a readable
                // message instead of the runtime division error.
                if (right == 0)
                {
                    throw new FormulaException(Strings.FormulaDivisionByZero);
                }

                left /= right;
            }
            else
            {
                left *= right;
            }
        }

        return left;
    }

    private decimal? ParseUnary()
    {
        // Recursive, so minus signs stack (--2 gives 2), and it binds tighter than * and /, so -a
        // * b is (-a) * b.
        if (position < tokens.Count
            && tokens[position].Kind == TokenKind.Operator
            && tokens[position].Text == "-")
        {
            position++;
            var operand = ParseUnary();
            return operand is null ? null : -operand.Value;
        }

        return ParsePrimary();
    }

    private decimal? ParsePrimary()
    {
        // Running out of tokens where an operand is needed, as in 'a +', means the formula is
        // incomplete.
        if (position >= tokens.Count)
        {
            throw new FormulaException(Strings.FormulaIncomplete);
        }

        var token = tokens[position++];

        switch (token.Kind)
        {
            case TokenKind.Number:
                // Read with the invariant culture, so the decimal separator does not depend on the
                // current locale.
                return decimal.Parse(token.Text, NumberStyles.Number, CultureInfo.InvariantCulture);

            case TokenKind.Identifier:
                // An identifier directly followed by '(' is a function call; otherwise it is a
                // name read from the current context, which may give empty.
                if (position < tokens.Count && tokens[position].Text == "(")
                {
                    return ParseCall(token.Text);
                }

                return context.Value(token.Text);

            case TokenKind.Operator when token.Text == "(":
                // Parentheses restart at the lowest level, so a comparison is allowed inside them.
                var inner = ParseComparison();
                Expect(")");
                return inner;

            default:
                throw new FormulaException(
                    string.Format(CultureInfo.CurrentCulture, Strings.FormulaUnknownToken, token.Text));
        }
    }

    private decimal? ParseCall(string name)
    {
        Expect("(");

        // sum_children and rollup take a column name, not an expression
        if (name.Equals("SUM_CHILDREN", StringComparison.OrdinalIgnoreCase)
            || name.Equals("ROLLUP", StringComparison.OrdinalIgnoreCase))
        {
            // Exactly one identifier is accepted: rollup(a + b) reads a, then fails at Expect(")")
            // on the '+'.
            var columnKey = ReadIdentifier();
            Expect(")");
            return name.Equals("ROLLUP", StringComparison.OrdinalIgnoreCase)
                ? context.Rollup(columnKey)
                : context.SumChildren(columnKey);
        }

        var arguments = new List<decimal?>();
        // An immediate ')' leaves the argument list empty, and Apply then checks it against the
        // function's arity; coalesce() gives empty.
        if (position < tokens.Count && tokens[position].Text != ")")
        {
            arguments.Add(ParseComparison());
            while (position < tokens.Count && tokens[position].Text == ",")
            {
                position++;
                arguments.Add(ParseComparison());
            }
        }

        Expect(")");
        return Apply(name, arguments);
    }

    private static decimal? Apply(string name, List<decimal?> arguments)
    {
        // Function names match case-insensitively through ToUpperInvariant; argument counts are
        // checked only after all arguments have been parsed.
        switch (name.ToUpperInvariant())
        {
            case "IF":
                Require(name, arguments, 3);
                // All three arguments are already evaluated, so a division by zero in the branch
                // not taken still throws; a non-zero condition picks the second argument, zero
                // picks the third.
                return arguments[0] is null
                    ? null
                    : arguments[0] != 0 ? arguments[1] : arguments[2];

            // coalesce: the first defined argument, otherwise empty
            case "COALESCE":
                return arguments.FirstOrDefault(argument => argument is not null);

            case "MIN":
                RequireAtLeast(name, arguments, 1);
                // One empty argument makes the result empty; Enumerable.Min alone would skip
                // nulls.
                return arguments.Any(argument => argument is null)
                    ? null
                    : arguments.Min();

            case "MAX":
                RequireAtLeast(name, arguments, 1);
                return arguments.Any(argument => argument is null)
                    ? null
                    : arguments.Max();

            case "ABS":
                Require(name, arguments, 1);
                return arguments[0] is null ? null : Math.Abs(arguments[0]!.Value);

            case "CEIL":
                Require(name, arguments, 1);
                return arguments[0] is null ? null : Math.Ceiling(arguments[0]!.Value);

            case "FLOOR":
                Require(name, arguments, 1);
                return arguments[0] is null ? null : Math.Floor(arguments[0]!.Value);

            case "ROUND":
                if (arguments.Count is not (1 or 2))
                {
                    throw new FormulaException(Strings.FormulaRoundArguments);
                }

                if (arguments[0] is null)
                {
                    return null;
                }

                // A missing or empty digits argument means 0 places; the cast truncates, so 1.9
                // becomes 1, and Math.Clamp limits it to 0..10, so -1 acts as 0.
                var digits = arguments.Count == 2 ? (int)arguments[1].GetValueOrDefault() : 0;
                // AwayFromZero rounds midpoints outward: round(2.345, 2) gives 2.35 and
                // round(-2.5) gives -3.
                return Math.Round(arguments[0]!.Value, Math.Clamp(digits, 0, 10), MidpointRounding.AwayFromZero);

            default:
                throw new FormulaException(
                    string.Format(CultureInfo.CurrentCulture, Strings.FormulaUnknownFunction, name));
        }
    }

    private static void Require(string name, List<decimal?> arguments, int count)
    {
        if (arguments.Count != count)
        {
            throw new FormulaException(
                string.Format(CultureInfo.CurrentCulture, Strings.FormulaArgumentCount, name, count));
        }
    }

    /// <summary>
    /// Uses the same message as the exact check, so the count shown is the minimum.
    /// </summary>
    private static void RequireAtLeast(string name, List<decimal?> arguments, int count)
    {
        if (arguments.Count < count)
        {
            throw new FormulaException(
                string.Format(CultureInfo.CurrentCulture, Strings.FormulaArgumentCount, name, count));
        }
    }

    /// <summary>
    /// Used only for sum_children and rollup, whose argument must be a single name token.
    /// </summary>
    private string ReadIdentifier()
    {
        if (position >= tokens.Count || tokens[position].Kind != TokenKind.Identifier)
        {
            throw new FormulaException(Strings.FormulaExpectedColumn);
        }

        return tokens[position++].Text;
    }

    /// <summary>
    /// Matches on text alone, whatever the token kind, and consumes the token only on success.
    /// </summary>
    private void Expect(string text)
    {
        if (position >= tokens.Count || tokens[position].Text != text)
        {
            throw new FormulaException(string.Format(CultureInfo.CurrentCulture, Strings.FormulaExpected, text));
        }

        position++;
    }

    /// <summary>
    /// Stands in for a row during Compile; every name and aggregate reads as empty.
    /// </summary>
    private sealed class EmptyContext : IFormulaContext
    {
        /// <summary>
        /// One shared instance serves every trial parse; it holds no state.
        /// </summary>
        public static EmptyContext Instance { get; } = new();

        public decimal? Value(string name) => null;

        public decimal? SumChildren(string columnKey) => null;

        public decimal? Rollup(string columnKey) => null;
    }
}
