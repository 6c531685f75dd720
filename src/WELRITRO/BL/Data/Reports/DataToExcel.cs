/*
 * Exports a DataTable to a new, visible Excel workbook through Office interop. Execute writes a
 * text header block from row 1, then one row of column titles and one row per DataRow below it.
 * The shared row counter is passed by reference, so each step continues where the previous one
 * stopped. A DataTablePrintGuide picks which columns to print, their titles, and how each value
 * becomes text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using Excel = Microsoft.Office.Interop.Excel;

namespace WELRITRO.BL.Data.Reports
{
    public class DataToExcel : IDisposable
    {
        /// <summary>
        /// Source rows; each DataRow becomes one worksheet row in PrintDataTable.
        /// </summary>
        private DataTable dataTableRecords;
        /// <summary>
        /// Supplies the printable column count, titles, type names and format strings that
        /// PrepareCellStrings and PrintDataTable index into.
        /// </summary>
        private DataTablePrintGuide printGuide;
        private string headerNameHighlightingIfEmpty;
        private bool disposed = false;
        string headerText;
        private string m_userName = "Program User";
        string m_dates;
        string m_documentInfo;
        string docTitle;
        string docName;
        bool alternateLineColoring;

        /*******   >>START< C# disposable interface Implementation   ******/
        // Use C# destructor syntax for finalization code.
        ~DataToExcel()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }

        /// <summary>
        /// Runs with true from Dispose and with false from the finalizer; in both cases it only
        /// sets the disposed flag.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
            }
            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from calling Dispose(false) again after an explicit Dispose.
            GC.SuppressFinalize(this);
        }
        /*******   >>END C# disposable interface Implementation   ******/

        private DataToExcel() { }

        public DataToExcel(string dates, string documentInfo, string user, DataTable dtRecords, DataTablePrintGuide printGuide, string documentName, string documentTitle, string headerNameHighlightingIfEmpty = "", bool alternateLineColoring = true)
        {
            // The stored user text always carries the "Printed by: " prefix.
            m_userName = "Printed by: " + user;
            m_dates = dates;
            m_documentInfo = documentInfo;
            this.dataTableRecords = dtRecords;
            this.printGuide = printGuide;
            this.headerNameHighlightingIfEmpty = headerNameHighlightingIfEmpty;
            this.alternateLineColoring = alternateLineColoring;
            docTitle = documentTitle;
            docName = documentName;
        }

        /// <summary>
        /// Opens Excel with a new workbook, writes the header block and the table into its first
        /// worksheet from row 1, then shows Excel to the user.
        /// </summary>
        public void Execute()
        {
            Excel.Application excelApp = new Excel.Application();
            Excel.Worksheet excelSheet = (Excel.Worksheet)excelApp.Workbooks.Add().Worksheets[1];
            int row = 1;
            int col = 1;
            PrintHeader(excelSheet, ref row, ref col);
            PrintDataTable(excelSheet, ref row, ref col);
            excelApp.Visible = true;
        }

        /// <summary>
        /// Splits on CR, LF and the platform newline and drops empty pieces, so blank lines vanish.
        /// Each line has trailing spaces trimmed, and the lines are rejoined with
        /// Environment.NewLine. For example, "A \r\n\r\nB" becomes "A" and "B" on two lines.
        /// </summary>
        string ReformatString(string p)
        {
            var split = p.Split(new string[] { "\n", "\r", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            string result = "";
            foreach (var item in split)
            {
                result += item.TrimEnd() + Environment.NewLine;
            }

            return result.TrimEnd();
        }



        /// <summary>
        /// The fill color is parsed from an HTML code such as "#CCCCFF" and converted to the OLE
        /// color value that Excel expects.
        /// </summary>
        public void FormattingExcelCells(Excel.Range range, string HTMLcolorCode, System.Drawing.Color fontColor, bool bold)
        {
            range.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.ColorTranslator.FromHtml(HTMLcolorCode));
            range.Font.Color = System.Drawing.ColorTranslator.ToOle(fontColor);
            range.Font.Bold = bold;
        }


        /// <summary>
        /// Writes the document name, the dates and, if present, the document info as one row per
        /// line. Tab-separated parts of a line go into columns 1, 2, and so on. For example, with
        /// the name "Report" and dates "From\tTo", A1 gets Report, A2 gets From and B2 gets To.
        /// startRow then ends at 4, leaving row 3 blank.
        /// </summary>
        public void PrintHeader(Excel.Worksheet excelSheet, ref int startRow, ref int startCol)
        {
            // Render the header:
            headerText = docName + Environment.NewLine;
            headerText += m_dates;
            if (!string.IsNullOrEmpty(m_documentInfo))
            {
                headerText += Environment.NewLine + m_documentInfo;
            }
            headerText = ReformatString(headerText);
            foreach (var line in headerText.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
            {
                var words = line.Split('\t');
                int c = 0;
                foreach (var w in words)
                {
                    c++;
                    excelSheet.Cells[startRow, c] = w;
                }
                startRow++;
            }
            // Leaves one empty row between the header block and the table.
            startRow++;
        }


        /// <summary>
        /// The row at entry becomes the title row. Each DataRow advances startRow before writing,
        /// so the data starts one row below the titles and startRow ends on the last data row. If
        /// the table has no rows, nothing is written, not even the titles.
        /// </summary>
        public void PrintDataTable(Excel.Worksheet excelSheet, ref int startRow, ref int startCol)
        {
            // Render the data as the last item.


            int headerRow = startRow;

            foreach (DataRow dr in dataTableRecords.Rows)
            {
                startRow++;

                List<string> oList = PrepareCellStrings(dr);

                // Create the columns from left to right:
                for (int i = 0; i < printGuide.columns; i++)
                {
                    Tuple<int, string> iterator = printGuide.GetListTupleOfPrintableColumnNumber(i);
                    int iterator_0 = iterator.Item1;

                    string headerText = printGuide.titles[iterator_0];


                    // True only while writing the first DataRow, so each title is written once.
                    if (startRow == headerRow + 1)
                    {
                        excelSheet.Cells[headerRow, i + 1] = headerText;
                        // Sets the font of the whole sheet to black. This runs again for every
                        // title cell.
                        excelSheet.Cells.Font.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Black);//Black-White Font default so dont cgange it from black so that it will print normally
                    }

                    // Cell text passes through ReformatString, so empty lines left by the newline
                    // replacement in PrepareCellStrings are dropped.
                    string s = ReformatString(oList[i]);
                    excelSheet.Cells[startRow, i + 1] = s;

                    // Checked only at the last column, once the whole row is filled. An even
                    // offset from the title row shades data rows 2, 4, 6 and so on. For example,
                    // with titles on row 4, row 6 is shaded across columns 1 to
                    // printGuide.columns.
                    if (alternateLineColoring && startRow > headerRow && i == printGuide.columns - 1 && (startRow - headerRow) % 2 == 0)
                    {
                        Excel.Range r1 = excelSheet.Range[excelSheet.Cells[startRow, 1], excelSheet.Cells[startRow, printGuide.columns]];
                        FormattingExcelCells(r1, "#CCCCFF", System.Drawing.Color.Black, bold: false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns one string per printable column, in print order. The column's type name in the
        /// guide picks the conversion, and an unknown type name throws.
        /// </summary>
        internal List<string> PrepareCellStrings(DataRow dr)
        {
            bool bValue = false;
            List<string> oList = new List<string>();
            for (int i = 0; i < printGuide.columns; i++)
            {
                // Maps the print position to the DataRow column index, which also indexes types
                // and formatStrings.
                int iDataIteratorIndex = printGuide.GetListIndexOfPrintableColumnNumber(i);

                string columnDataType = printGuide.types[iDataIteratorIndex];
                switch (columnDataType)
                {
                    // ********  DATE. ********
                    case "DateTime":
                        if (dr[iDataIteratorIndex] is DBNull)
                        {
                            oList.Add("");
                        }

                        else if (dr[iDataIteratorIndex] is DateTime?)
                        {
                            DateTime? dtValue = (DateTime?)dr[iDataIteratorIndex];
                            oList.Add(dtValue.Value.ToString(printGuide.formatStrings[iDataIteratorIndex]));
                        }

                        else
                        {
                            oList.Add("");
                        }
                        break;


                    // ********  STRING. ********
                    case "String":

                        {
                            string s = dr[iDataIteratorIndex].ToString().Trim();
                            // The carriage returns are converted first, then the line feeds.
                            s = s.Replace("\r", Environment.NewLine);
                            oList.Add(s.Replace("\n", Environment.NewLine));
                            break;
                        }

                    // ********  INTEGER. ********
                    case "Int":

                        // An unboxing cast, so DBNull or a non-int value throws
                        // InvalidCastException. The boolean cases below behave the same way.
                        oList.Add(((int)(dr[iDataIteratorIndex])).ToString());
                        break;

                    // ********  BOOLEAN "YES or BLANK" ********
                    case "YesBlank":
                        bValue = (bool)dr[iDataIteratorIndex];
                        oList.Add(bValue ? "Yes" : "");
                        break;
                    // ********  BOOLEAN "YES or NO" ********
                    case "YesNo":
                        bValue = (bool)dr[iDataIteratorIndex];
                        oList.Add(bValue ? "Yes" : "No");
                        break;

                    // ********  BOOLEAN "ON or OFF" ********
                    case "OnOff":
                        bValue = (bool)dr[iDataIteratorIndex];
                        oList.Add(bValue ? "On" : "Off");
                        break;


                    default:
                        throw new NotImplementedException("Attempting to print an undefined data type in 'Print Data Table'");
                }

            }
            return oList;
        }
    }
}
