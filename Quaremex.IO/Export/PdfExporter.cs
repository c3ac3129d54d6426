/*
 * Writes a project's calculation to a PDF in three sections: the tree, the summary with a total
 * line, and the costing. Each section starts on a new page. Save registers the font resolver
 * first, then hands each section to Pages as weighted columns and rows of already formatted text.
 * Pages keeps one drawing surface and a vertical position across all calls, so Section has to come
 * before Table. Finish has to come last, before the document is saved, because the footers need
 * the final page count.
 */
using System.Globalization;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Quaremex.Calculation;
using Quaremex.Domain;
using Res = Quaremex.IO.Resources.Strings;

namespace Quaremex.IO.Export;

/// <summary>The specification (the tree), the summary and the costing on landscape A4 pages.</summary>
public static class PdfExporter
{
    public static void Save(BomProject project, CalculationResult result, string path, string title)
    {
        PdfFontResolver.Register();
        using var document = new PdfDocument();
        document.Info.Title = title;
        var pages = new Pages(document);

        var treeColumns = project.Columns.Where(column => column.ShowInTree).ToList();
        pages.Section(title, Res.PdfSpecification);
        // Names are indented three spaces per level so the depth shows, and root lines (level 0)
        // are drawn bold.
        pages.Table(
            [
                new(Res.HeaderCode, 1.3), new(Res.HeaderName, 3), new(Res.HeaderKind, 1.5),
                new(Res.HeaderQuantity, 0.8, true), new(Res.HeaderUnit, 0.8), new(Res.HeaderRequired, 1.1, true),
                new(Res.HeaderUsed, 1.8), .. treeColumns.Select(column => new Column(ExportModel.ColumnName(column), 1, true)),
            ],
            result.Rows.Select(row => (Cells: (IReadOnlyList<string>)
            [
                row.Specified.Code, new string(' ', row.Level * 3) + row.Specified.Name, ExportModel.KindName(row.Specified.Kind),
                ExportModel.Format(row.Usage?.Quantity, 3), ExportModel.LineUnit(row), ExportModel.Format(row.TotalQuantity, 3),
                ExportModel.UsedItem(row), .. treeColumns.Select(column => ExportModel.Format(row.Value(column.Key), column.Precision)),
            ], Strong: row.Level == 0)));

        var columns = ExportModel.SummaryColumns(project).ToList();
        pages.Section(title, Res.SheetSummary);
        // The total line must have as many cells as there are columns: eight fixed ones, then one
        // empty cell per custom column. Absent amounts count as zero in the sum.
        pages.Table(
            [
                new(Res.HeaderCode, 1.3), new(Res.HeaderName, 3), new(Res.HeaderKind, 1.5), new(Res.HeaderRequired, 1.1, true),
                new(Res.HeaderUnit, 0.8), new(Res.HeaderPrice, 1, true), new(Res.HeaderAmount, 1.1, true), new(Res.HeaderPlaces, 0.6, true),
                .. columns.Select(column => new Column(ExportModel.ColumnName(column), 1, true)),
            ],
            result.Summary.Select(row => (Cells: (IReadOnlyList<string>)
            [
                row.Item.Code, row.Item.Name, ExportModel.KindName(row.Item.Kind), ExportModel.Format(row.Quantity, 3),
                Units.Shown(row.Unit), ExportModel.Format(row.Price, 2), ExportModel.Format(row.Amount, 2),
                row.Places.ToString(CultureInfo.CurrentCulture),
                .. columns.Select(column => ExportModel.Format(ExportModel.SummaryValue(result, row.Item, column.Key), column.Precision)),
            ], Strong: false)).Append((
            [
                Res.Total, "", "", "", "", "", ExportModel.Money(result.Summary.Sum(row => row.Amount ?? 0m), result.Cost.Currency), "",
                .. columns.Select(_ => ""),
            ], true)));

        pages.Section(title, Res.SheetCosting);
        // The empty third column with weight 4 keeps label and amount in the left half: weights 3
        // + 1 + 4 = 8, so the amounts end at the middle of the page.
        pages.Table(
            [new(Res.HeaderCostItem, 3), new(Res.HeaderAmount, 1, true), new(string.Empty, 4)],
            ExportModel.CostRows(result.Cost, project.Costing).Select(line => (Cells: (IReadOnlyList<string>)[line.Label, line.Value, ""], Strong: line.IsStrong)));

        pages.Finish(title);
        document.Save(path);
    }

    /// <summary>
    /// Weight is the column's share of the table width; Right aligns its text to the right edge.
    /// </summary>
    private sealed record Column(string Header, double Weight, bool Right = false);

    /// <summary>
    /// Draws tables line by line, starting a new page when one is full and repeating the table's
    /// header there. Text too wide for its cell is cut short with an ellipsis.
    /// </summary>
    private sealed class Pages(PdfDocument document)
    {
        /// <summary>
        /// Sizes are in points, and 842 × 595 is landscape A4. Width is 842 − 72 = 770.
        /// </summary>
        private const double PageWidth = 842, PageHeight = 595, Margin = 36, Line = 12, Padding = 2;
        private const double Width = PageWidth - 2 * Margin;

        private readonly XFont regular = new(PdfFontResolver.Family, 7.5);
        private readonly XFont bold = new(PdfFontResolver.Family, 7.5, XFontStyleEx.Bold);
        private readonly XFont heading = new(PdfFontResolver.Family, 12, XFontStyleEx.Bold);
        /// <summary>
        /// This stays null until the first NewPage, which is why a Section must open the document.
        /// </summary>
        private XGraphics graphics = null!;
        private double y;

        public void Section(string title, string name)
        {
            NewPage();
            graphics.DrawString($"{title} — {name}", heading, XBrushes.Black, new XRect(Margin, y, Width, 16), XStringFormats.TopLeft);
            y += 24;
        }

        public void Table(IReadOnlyList<Column> columns, IEnumerable<(IReadOnlyList<string> Cells, bool Strong)> rows)
        {
            // For the tree with no custom columns the weights sum to 10.3, so scale is about 74.8
            // points per unit and the name column gets about 224 points.
            var scale = Width / columns.Sum(column => column.Weight);
            Header();
            foreach (var (cells, strong) in rows)
            {
                // A page breaks when the next line would pass 595 − 36 = 559. The column header is
                // then drawn again at the top of the new page.
                if (y + Line > PageHeight - Margin)
                {
                    NewPage();
                    Header();
                }

                Draw(cells, strong ? bold : regular);
            }

            void Header()
            {
                Draw(columns.Select(column => column.Header).ToList(), bold);
                // A rule goes under the header, with a 2-point gap before the first row.
                graphics.DrawLine(XPens.Gray, Margin, y, Margin + Width, y);
                y += 2;
            }

            void Draw(IReadOnlyList<string> cells, XFont font)
            {
                var x = Margin;
                for (var i = 0; i < columns.Count; i++)
                {
                    var width = columns[i].Weight * scale;
                    // Cells are read by column index, so a row needs at least as many cells as
                    // there are columns; any extra cells are ignored.
                    graphics.DrawString(Fit(cells[i], font, width - 2 * Padding), font, XBrushes.Black,
                        new XRect(x + Padding, y, width - 2 * Padding, Line),
                        columns[i].Right ? XStringFormats.TopRight : XStringFormats.TopLeft);
                    x += width;
                }

                y += Line;
            }
        }

        /// <summary>Numbers every page at its foot.</summary>
        public void Finish(string title)
        {
            // This closes the last page's surface. Each page is then reopened with Append, so the
            // footer is drawn over what is already there.
            graphics.Dispose();
            for (var i = 0; i < document.PageCount; i++)
            {
                using var footer = XGraphics.FromPdfPage(document.Pages[i], XGraphicsPdfPageOptions.Append);
                // The footer sits at 595 − 36 + 8 = 567, just below the lowest row, and is aligned
                // right. The page number starts at 1.
                footer.DrawString(string.Format(CultureInfo.CurrentCulture, Res.PdfPage, title, i + 1, document.PageCount),
                    regular, XBrushes.Gray, new XRect(Margin, PageHeight - Margin + 8, Width, Line), XStringFormats.TopRight);
            }
        }

        private void NewPage()
        {
            // The null check covers the first call, when no surface exists yet.
            graphics?.Dispose();
            var page = document.AddPage();
            page.Width = XUnit.FromPoint(PageWidth);
            page.Height = XUnit.FromPoint(PageHeight);
            graphics = XGraphics.FromPdfPage(page);
            y = Margin;
        }

        private string Fit(string text, XFont font, double width)
        {
            // Otherwise characters are dropped from the end until the text plus "…" fits. If
            // nothing fits, only "…" is returned.
            if (graphics.MeasureString(text, font).Width <= width)
                return text;
            while (text.Length > 0 && graphics.MeasureString(text + "…", font).Width > width)
                text = text[..^1];
            return text + "…";
        }
    }
}
