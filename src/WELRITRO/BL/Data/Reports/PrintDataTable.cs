using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;

namespace WELRITRO.BL.Data.Reports
{
    /// <summary>
    /// Prints a report's DataTable on the default printer, in landscape, as its print guide says:
    /// on every page the document name, the dates and the filter information, "Printed by" and the
    /// page number, then the printed columns' titles and as many rows as fit.
    /// </summary>
    public class PrintDataTable : IDisposable
    {
        /// <summary>
        /// Print sends the report straight to the default printer, without a dialog.
        /// </summary>
        public enum PRINTTYPE
        {
            Print
        }

        private string dates;
        private string documentInfo;
        private string user;
        private DataTable records;
        private DataTablePrintGuide printGuide;
        private string documentName;
        private string documentTitle;
        private DataToExcel cellText;
        private Font titleFont = new Font(FontFamily.GenericSansSerif, 12f, FontStyle.Bold);
        private Font headingFont = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Bold);
        private Font textFont = new Font(FontFamily.GenericSansSerif, 8f);
        // The first row of each page laid out so far, for the page bounds in layoutBounds.
        private List<int> pageStarts;
        private Rectangle layoutBounds;
        // Points left blank at the right of each cell, inside its column, so neighbours stay apart.
        private const float cellGap = 4f;

        /// <summary>
        /// documentName heads every page and documentTitle names the print job. The cells are written
        /// as the Excel export writes them.
        /// </summary>
        public PrintDataTable(string dates, string documentInfo, string user, DataTable records, DataTablePrintGuide printGuide, string documentName, string documentTitle, PRINTTYPE printType, string headerNameHighlightingIfEmpty)
        {
            this.dates = dates ?? "";
            this.documentInfo = documentInfo ?? "";
            this.user = user ?? "";
            this.records = records;
            this.printGuide = printGuide;
            this.documentName = documentName ?? "";
            this.documentTitle = documentTitle ?? "";
            cellText = new DataToExcel(dates, documentInfo, user, records, printGuide, documentName, documentTitle);
        }

        public void Dispose()
        {
            titleFont.Dispose();
            headingFont.Dispose();
            textFont.Dispose();
            cellText.Dispose();
        }

        /// <summary>
        /// Prints the report.
        /// </summary>
        public void Execute()
        {
            using (PrintDocument document = new PrintDocument())
            {
                document.DocumentName = documentTitle;
                document.PrintController = new StandardPrintController();
                int page = 0;
                document.PrintPage += (sender, e) =>
                {
                    // Laid out in points, from the margins in hundredths of an inch: Mono places
                    // printed text in points whatever the page unit is.
                    e.Graphics.PageUnit = GraphicsUnit.Point;
                    Rectangle m = e.MarginBounds;
                    e.HasMorePages = RenderPage(e.Graphics, new Rectangle(m.X * 72 / 100, m.Y * 72 / 100, m.Width * 72 / 100, m.Height * 72 / 100), page++);
                };
                // Under Mono a landscape job reaches CUPS as a portrait page with a landscape option,
                // and CUPS turns the pages after the first: there the paper itself lies landscape.
                PageSettings settings = document.DefaultPageSettings;
                if (Type.GetType("Mono.Runtime") == null)
                {
                    settings.Landscape = true;
                }
                else
                {
                    settings.PaperSize = new PaperSize(settings.PaperSize.PaperName, settings.PaperSize.Height, settings.PaperSize.Width);
                }
                document.Print();
            }
        }

        /// <summary>
        /// Draws page pageIndex (from 0) inside bounds and returns whether more pages follow. Pages
        /// before it are laid out first when they have not been yet.
        /// </summary>
        private bool RenderPage(Graphics graphics, Rectangle bounds, int pageIndex)
        {
            if (pageStarts == null || bounds != layoutBounds)
            {
                pageStarts = new List<int> { 0 };
                layoutBounds = bounds;
            }
            while (pageStarts.Count <= pageIndex)
            {
                pageStarts.Add(LayOutPage(graphics, bounds, pageStarts.Count - 1, false));
            }
            int nextRow = LayOutPage(graphics, bounds, pageIndex, true);
            if (pageStarts.Count == pageIndex + 1)
            {
                pageStarts.Add(nextRow);
            }
            return nextRow < records.Rows.Count;
        }

        /// <summary>
        /// Lays out one page, drawing it only when draw is set, and returns the first row of the next
        /// page. A page always takes at least one row, so a row taller than a page is cut off.
        /// </summary>
        private int LayOutPage(Graphics g, Rectangle bounds, int pageIndex, bool draw)
        {
            float lineHeight = textFont.GetHeight(g);
            float y = bounds.Top;
            y += DrawText(g, documentName, titleFont, bounds.Left, y, bounds.Width, StringAlignment.Near, draw);
            float infoWidth = bounds.Width * 0.7f;
            float infoHeight = DrawText(g, (dates + "\n" + documentInfo.Replace("\r\n", "\n")).Trim(), textFont, bounds.Left, y, infoWidth, StringAlignment.Near, draw);
            DrawText(g, "Printed by: " + user + "\nPage " + (pageIndex + 1), textFont, bounds.Left + infoWidth, y, bounds.Width - infoWidth, StringAlignment.Far, draw);
            y += Math.Max(infoHeight, 2 * lineHeight) + lineHeight;

            // The printed columns share the page width in proportion to the widths they ask for.
            int count = printGuide.columns;
            int[] index = new int[count];
            float[] width = new float[count];
            float total = 0;
            string[] titles = new string[count];
            for (int i = 0; i < count; i++)
            {
                index[i] = printGuide.GetListIndexOfPrintableColumnNumber(i);
                width[i] = printGuide.RequestedWidth(index[i], bounds.Width);
                total += width[i];
                titles[i] = printGuide.titles[index[i]];
            }
            for (int i = 0; i < count; i++)
            {
                width[i] *= bounds.Width / total;
            }

            float titleHeight = RowHeight(g, titles, headingFont, width);
            DrawRow(g, titles, headingFont, bounds.Left, y, width, index, titleHeight, draw);
            y += titleHeight;
            if (draw)
            {
                g.DrawLine(Pens.Black, bounds.Left, y, bounds.Right, y);
            }
            y += lineHeight / 4;

            int row = pageStarts[pageIndex];
            for (bool first = true; row < records.Rows.Count; row++, first = false)
            {
                string[] cells = cellText.PrepareCellStrings(records.Rows[row]).ToArray();
                float height = RowHeight(g, cells, textFont, width);
                if (!first && y + height > bounds.Bottom)
                {
                    break;
                }
                DrawRow(g, cells, textFont, bounds.Left, y, width, index, Math.Max(0, Math.Min(height, bounds.Bottom - y)), draw);
                y += height + lineHeight / 4;
            }
            return row;
        }

        private float DrawText(Graphics g, string text, Font font, float left, float top, float width, StringAlignment alignment, bool draw)
        {
            if (text.Length == 0)
            {
                return 0;
            }
            // NoClip: under Mono a printer's Graphics has an empty visible area, which would clip away
            // all text laid out in a rectangle. Each rectangle is measured to fit its text.
            using (StringFormat format = new StringFormat(StringFormatFlags.NoClip) { Alignment = alignment })
            {
                SizeF size = g.MeasureString(text, font, (int)width, format);
                if (draw)
                {
                    g.DrawString(text, font, Brushes.Black, new RectangleF(left, top, width, size.Height), format);
                }
                return size.Height;
            }
        }

        private float RowHeight(Graphics g, string[] cells, Font font, float[] width)
        {
            float height = font.GetHeight(g);
            for (int i = 0; i < cells.Length; i++)
            {
                height = Math.Max(height, g.MeasureString(cells[i], font, Math.Max(1, (int)(width[i] - cellGap))).Height);
            }
            return height;
        }

        private void DrawRow(Graphics g, string[] cells, Font font, float left, float top, float[] width, int[] index, float height, bool draw)
        {
            if (!draw)
            {
                return;
            }
            float x = left;
            for (int i = 0; i < cells.Length; i++)
            {
                using (StringFormat format = new StringFormat(StringFormatFlags.NoClip) { Alignment = printGuide.IsRightAligned(index[i]) ? StringAlignment.Far : StringAlignment.Near })
                {
                    g.DrawString(cells[i], font, Brushes.Black, new RectangleF(x, top, Math.Max(1, width[i] - cellGap), height), format);
                }
                x += width[i];
            }
        }
    }
}
