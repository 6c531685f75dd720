// Stand-in for the Excel primary interop assembly (Microsoft.Office.Interop.Excel), which no
// registry serves here and whose host program is not part of this build: only the members this
// project calls. Nothing is shown or saved; a worksheet keeps in memory what is written to it
// (cell values, interior colour, font colour and bold) so that an export can be read back, e.g.
// ((Range)sheet.Cells[2, 3]).Value2 or sheet.Cells[2, 3].Interior.Color.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.Office.Interop.Excel
{
	public class Application
	{
		public Application()
		{
			Workbooks = new Workbooks();
			LastStarted = this;
		}

		/// <summary>Not in Excel: the Application created last, so that what a report wrote can be read back.</summary>
		public static Application LastStarted { get; private set; }

		public bool Visible { get; set; }
		public Workbooks Workbooks { get; private set; }
	}

	public class Workbooks
	{
		readonly List<Workbook> books = new List<Workbook>();

		internal Workbooks()
		{
		}

		/// <summary>The workbook at a 1-based index.</summary>
		public Workbook this[object index] { get { return books[Range.ToInt(index) - 1]; } }

		/// <summary>A new workbook with one empty worksheet.</summary>
		public Workbook Add()
		{
			Workbook book = new Workbook();
			books.Add(book);
			return book;
		}
	}

	public class Workbook
	{
		internal Workbook()
		{
			Worksheets = new Sheets();
		}

		public Sheets Worksheets { get; private set; }
	}

	public class Sheets
	{
		readonly List<Worksheet> sheets = new List<Worksheet> { new Worksheet() };

		internal Sheets()
		{
		}

		/// <summary>The worksheet at a 1-based index.</summary>
		public Worksheet this[object index] { get { return sheets[Range.ToInt(index) - 1]; } }
	}

	public class Worksheet
	{
		internal const int MaxRows = 1048576;
		internal const int MaxColumns = 16384;

		// What was written, by (row, column); both 1-based.
		readonly Dictionary<(int, int), Cell> cells = new Dictionary<(int, int), Cell>();
		// What was set on the whole sheet (through Cells); a cell without its own setting shows it.
		readonly Cell sheetWide = new Cell();

		internal Worksheet()
		{
			Cells = new Range(this, 1, 1, MaxRows, MaxColumns);
		}

		/// <summary>The whole sheet. Cells[row, column] is the one-cell Range there; Cells[row, column] = value writes it.</summary>
		public Range Cells { get; private set; }

		/// <summary>
		/// Range[cell1, cell2] is the rectangle from cell1 to cell2, each a Range (e.g. Cells[r, c]). The
		/// same object as Cells: its indexer picks a rectangle when given Ranges and a single cell when
		/// given row and column numbers.
		/// </summary>
		public Range Range { get { return Cells; } }

		/// <summary>The one cell at an address such as "B2".</summary>
		public Range get_Range(object cell1)
		{
			return Cells.Resolve(cell1, null);
		}

		internal Cell Find(int row, int column)
		{
			Cell cell;
			return cells.TryGetValue((row, column), out cell) ? cell : null;
		}

		internal Cell GetOrAdd(int row, int column)
		{
			Cell cell = Find(row, column);
			if (cell == null)
			{
				cell = new Cell();
				cells.Add((row, column), cell);
			}
			return cell;
		}

		internal object Read(int row, int column, Func<Cell, object> property)
		{
			Cell cell = Find(row, column);
			object value = cell == null ? null : property(cell);
			return value ?? property(sheetWide);
		}

		/// <summary>Sets a property on the whole sheet: the sheet-wide value, and every cell that has its own.</summary>
		internal void ApplyToAll(Action<Cell> set)
		{
			set(sheetWide);
			foreach (Cell cell in cells.Values)
			{
				set(cell);
			}
		}
	}

	/// <summary>What one cell holds. A null property means "not set here".</summary>
	internal class Cell
	{
		public object Value;
		public object InteriorColor;
		public object FontColor;
		public object FontBold;
	}

	/// <summary>A rectangle of cells on one worksheet.</summary>
	public class Range
	{
		readonly Worksheet sheet;
		// The first and last row and column (1-based).
		readonly int row, column, lastRow, lastColumn;

		internal Range(Worksheet sheet, int row, int column, int lastRow, int lastColumn)
		{
			if (row < 1 || column < 1 || lastRow > Worksheet.MaxRows || lastColumn > Worksheet.MaxColumns || row > lastRow || column > lastColumn)
			{
				throw new ArgumentOutOfRangeException("row", "The range lies outside the worksheet.");
			}
			this.sheet = sheet;
			this.row = row;
			this.column = column;
			this.lastRow = lastRow;
			this.lastColumn = lastColumn;
			Interior = new Interior(this);
			Font = new Font(this);
		}

		public Interior Interior { get; private set; }
		public Font Font { get; private set; }

		/// <summary>The first cell's value; setting it writes every cell of the range.</summary>
		public object Value2
		{
			get { return Read(c => c.Value); }
			set { Apply(c => c.Value = value); }
		}

		/// <summary>
		/// [row, column] (numbers counted from this range's first cell) is that one cell. [cell1, cell2]
		/// with Ranges is the rectangle they span. Setting writes the value into every cell addressed.
		/// </summary>
		public dynamic this[object rowIndex, object columnIndex]
		{
			get { return Resolve(rowIndex, columnIndex); }
			set
			{
				object written = value;
				Resolve(rowIndex, columnIndex).Value2 = written;
			}
		}

		internal Range Resolve(object first, object second)
		{
			if (first is int)
			{
				int r = row + ToInt(first) - 1;
				int c = column + ToInt(second) - 1;
				return new Range(sheet, r, c, r, c);
			}

			Range from = ToRange(first);
			Range to = second == null ? from : ToRange(second);
			return new Range(sheet,
				Math.Min(from.row, to.row), Math.Min(from.column, to.column),
				Math.Max(from.lastRow, to.lastRow), Math.Max(from.lastColumn, to.lastColumn));
		}

		internal object Read(Func<Cell, object> property)
		{
			return sheet.Read(row, column, property);
		}

		/// <summary>Sets a property on every cell of the range.</summary>
		internal void Apply(Action<Cell> set)
		{
			if (row == 1 && column == 1 && lastRow == Worksheet.MaxRows && lastColumn == Worksheet.MaxColumns)
			{
				sheet.ApplyToAll(set);
				return;
			}
			for (int r = row; r <= lastRow; r++)
			{
				for (int c = column; c <= lastColumn; c++)
				{
					set(sheet.GetOrAdd(r, c));
				}
			}
		}

		Range ToRange(object cell)
		{
			Range range = cell as Range;
			if (range != null)
			{
				if (range.sheet != sheet) throw new ArgumentException("The range belongs to another worksheet.");
				return range;
			}
			string address = cell as string;
			if (address == null) throw new ArgumentException("Expected a Range or an address such as \"B2\".");

			string text = address.Trim();
			int split = 0, r;
			while (split < text.Length && char.IsLetter(text[split])) split++;
			if (split == 0 || split == text.Length || !int.TryParse(text.Substring(split), NumberStyles.None, CultureInfo.InvariantCulture, out r))
			{
				throw new ArgumentException("Not a cell address: " + address);
			}
			int c = ColumnNumber(text.Substring(0, split));
			return new Range(sheet, r, c, r, c);
		}

		/// <summary>"A" is 1, "Z" 26, "AA" 27.</summary>
		static int ColumnNumber(string letters)
		{
			int column = 0;
			foreach (char ch in letters.Trim().ToUpperInvariant())
			{
				if (ch < 'A' || ch > 'Z') throw new ArgumentException("Not a column name: " + letters);
				column = column * 26 + (ch - 'A' + 1);
			}
			return column;
		}

		internal static int ToInt(object value)
		{
			if (!(value is int)) throw new ArgumentException("Expected a number, got " + (value == null ? "null" : value.GetType().Name) + ".");
			return (int)value;
		}
	}

	public class Interior
	{
		readonly Range range;

		internal Interior(Range range)
		{
			this.range = range;
		}

		/// <summary>As set (e.g. a System.Drawing.Color or an OLE colour number); read from the first cell.</summary>
		public object Color
		{
			get { return range.Read(c => c.InteriorColor); }
			set { range.Apply(c => c.InteriorColor = value); }
		}
	}

	public class Font
	{
		readonly Range range;

		internal Font(Range range)
		{
			this.range = range;
		}

		/// <summary>As set (e.g. a System.Drawing.Color or an OLE colour number); read from the first cell.</summary>
		public object Color
		{
			get { return range.Read(c => c.FontColor); }
			set { range.Apply(c => c.FontColor = value); }
		}

		public object Bold
		{
			get { return range.Read(c => c.FontBold); }
			set { range.Apply(c => c.FontBold = value); }
		}
	}
}
