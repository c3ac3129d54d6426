using System.Text;
using ClosedXML.Excel;

namespace Quaremex.IO.Import;

/// <summary>
/// Reads table files and pasted text into sheets of cell texts.
///
/// A cell keeps its leading spaces, because indentation is one of the ways a hierarchy is
/// written; only trailing spaces go. Rows with no filled cell are spacers and are dropped.
/// </summary>
public static class TableReader
{
    /// <summary>
    /// One sheet per worksheet of an .xlsx/.xlsm workbook, one sheet for a .csv/.tsv/.txt file.
    /// An unreadable file throws <see cref="IOException"/> or <see cref="InvalidOperationException"/>.
    /// </summary>
    public static IReadOnlyList<TableSheet> Read(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        string extension = Path.GetExtension(path).ToLowerInvariant();
        try
        {
            return extension switch
            {
                ".xlsx" or ".xlsm" => ReadWorkbook(path),
                ".csv" or ".tsv" or ".txt" => [ReadDelimited(File.ReadAllText(path), Path.GetFileNameWithoutExtension(path))],
                _ => throw new InvalidOperationException($"Unsupported table file type: {extension}"),
            };
        }
        catch (Exception exception) when (exception is not (IOException or InvalidOperationException))
        {
            // A damaged package surfaces as zip or XML errors, a forbidden file as an access error.
            throw new InvalidOperationException(exception.Message, exception);
        }
    }

    /// <summary>
    /// Turns delimited text into a sheet: tab-, semicolon- or comma-separated, cells in double
    /// quotes may hold separators, doubled quotes and line breaks.
    /// </summary>
    public static TableSheet ReadDelimited(string text, string name)
    {
        ArgumentNullException.ThrowIfNull(text);
        char separator = Separator(text);
        var rows = new List<IReadOnlyList<string>>();
        var row = new List<string>();
        var cell = new StringBuilder();
        bool quoted = false;

        for (int i = 0; i < text.Length; i++)
        {
            char symbol = text[i];
            if (quoted)
            {
                if (symbol != '"') cell.Append(symbol);
                else if (i + 1 < text.Length && text[i + 1] == '"') cell.Append(text[++i]);
                else quoted = false;
            }
            // A quote opens a quoted cell only where the cell begins.
            else if (symbol == '"' && cell.Length == 0) quoted = true;
            else if (symbol == separator) EndCell();
            else if (symbol is '\r' or '\n')
            {
                if (symbol == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                EndRow();
            }
            else cell.Append(symbol);
        }
        EndRow();
        return new TableSheet(name, rows);

        void EndCell()
        {
            row.Add(cell.ToString().TrimEnd());
            cell.Clear();
        }

        void EndRow()
        {
            EndCell();
            if (row.Any(value => value.Trim().Length > 0)) rows.Add(row);
            row = [];
        }
    }

    private static List<TableSheet> ReadWorkbook(string path)
    {
        using var workbook = new XLWorkbook(path);
        var sheets = new List<TableSheet>();
        foreach (IXLWorksheet worksheet in workbook.Worksheets)
        {
            var rows = new List<IReadOnlyList<string>>();
            if (worksheet.RangeUsed() is { } used)
            {
                foreach (IXLRangeRow line in used.Rows())
                {
                    var cells = line.Cells().Select(cell => cell.GetFormattedString().TrimEnd()).ToList();
                    if (cells.Any(value => value.Trim().Length > 0)) rows.Add(cells);
                }
            }
            sheets.Add(new TableSheet(worksheet.Name, rows));
        }
        return sheets;
    }

    /// <summary>
    /// A tab wins, then a semicolon. A comma is also a decimal mark ("Wire 2,5 m"), so it separates
    /// cells only when at least two lines hold it outside quotes, all of them the same number of times.
    /// </summary>
    private static char Separator(string text)
    {
        string[] lines = text.Split('\n');
        foreach (char candidate in "\t;")
        {
            if (lines.Any(line => Count(line, candidate) > 0)) return candidate;
        }
        var commas = lines.Select(line => Count(line, ',')).Where(count => count > 0).ToList();
        return commas.Count > 1 && commas.Distinct().Count() == 1 ? ',' : '\0';
    }

    private static int Count(string line, char separator)
    {
        int count = 0;
        bool quoted = false;
        foreach (char symbol in line)
        {
            if (symbol == '"') quoted = !quoted;
            else if (symbol == separator && !quoted) count++;
        }
        return count;
    }
}
