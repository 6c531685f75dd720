/*
 * Tests of the report helpers that need no database. The first covers DataFilterUtility's parsing
 * and matching of comma-separated SQL LIKE patterns. The second covers DataToExcel's export of a
 * DataTable laid out by a DataTablePrintGuide. The export test needs Excel installed, since it
 * reads the finished sheet back from the running application.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using WELRITRO.BL.Data.Reports;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace WELRITRO.Tests
{
	public class ReportsTests
	{
		[Fact]
		public void FilterListsMatchLikeSqlLikeWithoutCase()
		{
			// Each item is trimmed, and empty items between commas are dropped.
			List<string> like = DataFilterUtility.StringToList(" Accepted, declin% ,, A_ ");
			Assert.Equal(new[] { "Accepted", "declin%", "A_" }, like);

			// % matches any run of characters and _ exactly one, without regard to case: "ab"
			// matches "A_" while "abc" does not.
			Assert.True(DataFilterUtility.MatchFound("ACCEPTED", like, false));
			Assert.True(DataFilterUtility.MatchFound("Declined by facility", like, false));
			Assert.True(DataFilterUtility.MatchFound("ab", like, false));
			// Patterns match the whole value, so "Not accepted" matches none of them even though
			// it contains "accepted"; the last argument changes nothing when the list has items.
			Assert.False(DataFilterUtility.MatchFound("Not accepted", like, true));
			Assert.False(DataFilterUtility.MatchFound("abc", like, true));

			// A report keeps a row when it matches the like list (none: every row) and not the
			// not-like list (none: no row).
			Assert.True(DataFilterUtility.MatchFound("anything", new List<string>(), true));
			Assert.False(DataFilterUtility.MatchFound("anything", DataFilterUtility.StringToList(""), false));
		}

		[Fact]
		public void ExcelExportWritesHeaderTitlesAndFormattedCells()
		{
			DataTable table = new DataTable();
			table.Columns.Add("Run Number", typeof(string));
			table.Columns.Add("Review", typeof(bool));
			table.Columns.Add("Dispatch Time", typeof(string));
			table.Columns.Add("Alarm", typeof(DateTime));
			table.Columns.Add("Issues", typeof(string));
			// One row with a true Review, a time string and an alarm at 14:05:09.
			table.Rows.Add("R-17", true, "14:00:00", new DateTime(2024, 3, 7, 14, 5, 9), "none");

			// As the reports build it when ShowDispatchTime is off, with one format string too few.
			DataTablePrintGuide guide = new DataTablePrintGuide(4, new List<bool> { true, true, false, true, true },
				new List<string> { "Run Number", "Review", "Dispatch Time", "Alarm", "Issues" },
				new List<string> { "String", "YesBlank", "String", "DateTime", "String" },
				new List<string> { "", "", "", "HH:mm" }, new List<int>(),
				new List<DataGridViewAutoSizeColumnMode>(), true, new List<float> { 15, 10, 10, 10, 35 });

			// The visibility list hides Dispatch Time, so four columns reach the sheet. The four
			// format strings pair with the first four columns, which puts "HH:mm" on Alarm, so
			// 14:05:09 is written as "14:05", and YesBlank writes true as "Yes".
			using (DataToExcel export = new DataToExcel("3/1/2024 to 3/7/2024", "Filtered by:\n", "tester", table, guide, "Test Calls", "Test", "", true))
			{
				export.Execute();
			}

			// The export leaves Excel open and visible, and the sheet is read from that running
			// instance.
			Excel.Application excel = Excel.Application.LastStarted;
			Assert.True(excel.Visible);
			Excel.Worksheet sheet = excel.Workbooks[1].Worksheets[1];
			// Title, date range and filter text fill rows 1 to 3, with the filter text's trailing
			// newline dropped; headers are on row 5 and data starts on row 6.
			Assert.Equal("Test Calls", sheet.get_Range("A1").Value2);
			Assert.Equal("3/1/2024 to 3/7/2024", sheet.get_Range("A2").Value2);
			Assert.Equal("Filtered by:", sheet.get_Range("A3").Value2);
			Assert.Equal(new object[] { "Run Number", "Review", "Alarm", "Issues" },
				new[] { sheet.get_Range("A5").Value2, sheet.get_Range("B5").Value2, sheet.get_Range("C5").Value2, sheet.get_Range("D5").Value2 });
			Assert.Equal(new object[] { "R-17", "Yes", "14:05", "none" },
				new[] { sheet.get_Range("A6").Value2, sheet.get_Range("B6").Value2, sheet.get_Range("C6").Value2, sheet.get_Range("D6").Value2 });
		}
	}
}
