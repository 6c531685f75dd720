using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WELRITRO.BL.Data.Reports
{
    /// <summary>
    /// Says how the columns of a report's DataTable are printed or exported. The lists run in
    /// parallel, one entry per DataTable column (list index = column index); printColumn says which
    /// of them appear. columns is the number of printed columns, so the n-th printed column
    /// (counted from 0) is the n-th column whose printColumn flag is true.
    /// </summary>
    public class DataTablePrintGuide
    {
        /// <summary>
        /// The number of printed columns.
        /// </summary>
        public int columns { get; private set; }
        public List<string> titles { get; private set; }
        /// <summary>
        /// How a cell is written: "String", "DateTime", "Int", "YesBlank", "YesNo" or "OnOff".
        /// </summary>
        public List<string> types { get; private set; }
        /// <summary>
        /// The DateTime format of each column; "" for the others.
        /// </summary>
        public List<string> formatStrings { get; private set; }

        private List<bool> printColumn;
        private List<int> widths;
        private List<float> columnPercents;
        private bool rightAlignDigitalColumns;

        /// <summary>
        /// The lists are copied. Some reports pass lists shorter than the columns they print, so the
        /// copies of titles, types and formatStrings are filled up to max(columns, printColumn.Count)
        /// with "", "String" and "" (a missing format is no format). widths are the base widths in
        /// hundredths of an inch, scaled to the page when printed; columnPercentList gives a column
        /// without a width that percentage of the page width. The auto-size modes only concern an
        /// on-screen grid and are not used for printing or exporting.
        /// </summary>
        public DataTablePrintGuide(int columns, List<bool> printColumn, List<string> titles, List<string> types, List<string> formatStrings, List<int> widths, List<DataGridViewAutoSizeColumnMode> autoSizeModes, bool setRightAlignForDigitalColumnTypes, List<float> columnPercentList)
        {
            this.columns = columns;
            this.printColumn = new List<bool>(printColumn ?? new List<bool>());
            int length = Math.Max(columns, this.printColumn.Count);
            this.titles = Filled(titles, length, "");
            this.types = Filled(types, length, "String");
            this.formatStrings = Filled(formatStrings, length, "");
            this.widths = new List<int>(widths ?? new List<int>());
            this.columnPercents = new List<float>(columnPercentList ?? new List<float>());
            this.rightAlignDigitalColumns = setRightAlignForDigitalColumnTypes;
        }

        private static List<string> Filled(List<string> values, int length, string filler)
        {
            List<string> copy = new List<string>(values ?? new List<string>());
            while (copy.Count < length)
            {
                copy.Add(filler);
            }
            return copy;
        }

        /// <summary>
        /// The list index (and DataTable column index) of the printed column printColumn, e.g. 4 for
        /// printed column 3 when list entry 3 is not printed. Throws ArgumentOutOfRangeException
        /// when there are not that many printed columns.
        /// </summary>
        public int GetListIndexOfPrintableColumnNumber(int printColumn)
        {
            int printed = -1;
            for (int i = 0; i < this.printColumn.Count; i++)
            {
                if (this.printColumn[i] && ++printed == printColumn)
                {
                    return i;
                }
            }
            throw new ArgumentOutOfRangeException("printColumn", printColumn, "The print guide has fewer printed columns.");
        }

        /// <summary>
        /// The list index of the printed column printColumn, with its title.
        /// </summary>
        public Tuple<int, string> GetListTupleOfPrintableColumnNumber(int printColumn)
        {
            int index = GetListIndexOfPrintableColumnNumber(printColumn);
            return Tuple.Create(index, titles[index]);
        }

        /// <summary>
        /// The width the column at listIndex asks for on a page pageWidth wide (same unit): its base
        /// width, else its percentage of the page, else an equal share. The printer scales the
        /// printed columns' widths together to fit the page.
        /// </summary>
        internal float RequestedWidth(int listIndex, float pageWidth)
        {
            if (listIndex < widths.Count && widths[listIndex] > 0)
            {
                return widths[listIndex];
            }
            if (listIndex < columnPercents.Count && columnPercents[listIndex] > 0)
            {
                return pageWidth * columnPercents[listIndex] / 100f;
            }
            return pageWidth / Math.Max(columns, 1);
        }

        /// <summary>
        /// Numeric ("Int") columns are right-aligned when the report asked for it.
        /// </summary>
        internal bool IsRightAligned(int listIndex)
        {
            return rightAlignDigitalColumns && types[listIndex] == "Int";
        }
    }
}
