/*
 * Produces an ambulance transport report for one fire department over a date range, for printing
 * or spreadsheet export. LoadData runs a stored procedure against the department's database and
 * copies the rows into reportDataTable. For transports linked to a master trauma call, it replaces
 * the address with that call's address, sets display captions, and then builds myExcelData, a
 * string-only copy in export column order. Print and ExportToExcel each rebuild a
 * DataTablePrintGuide describing their columns and pass a copy of the data to a printer or
 * exporter. The required order is: set fdNum and call SetDateInfo, then LoadData, then Print or
 * ExportToExcel, because both guide builders read the tables LoadData fills.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using WELRITRO.Common;
using WELRITRO.BL.Data.SqlData;
using System.Text;
using WELRITRO.BL.Data;
using System.Globalization;

namespace WELRITRO.BL.Data.Reports {
  /// <summary>
  /// Implements the report-generator contract; the public properties are the settings and results a
  /// caller reads or sets around LoadData.
  /// </summary>
  public class AmbulanceTransportDetails : IReportGenerator, IDisposable {
    /// <summary>
    /// Scratch DataSet for the main stored procedure result; it is created fresh and disposed
    /// inside each LoadData call.
    /// </summary>
    private DataSet addressInfo;
    /// <summary>
    /// Export-ready copy of reportDataTable in which every value is a preformatted string; rebuilt
    /// at the end of each LoadData.
    /// </summary>
    private DataTable myExcelData;
    public Font displayFont;
    /// <summary>
    /// Forwarded as the second argument of GetTraumaCallMasterInfo when master call addresses are
    /// looked up.
    /// </summary>
    private bool showArchives = false;

    // IReportGenerator
    public DataTablePrintGuide printGuide { get; private set; }
    /// <summary>
    /// Raw report rows owned by this object; LoadData disposes and replaces it, and Dispose
    /// releases it.
    /// </summary>
    public DataTable reportDataTable { get; private set; }
    public DateTime startDate { get; private set; }
    public DateTime endDate { get; private set; }
    public string dateInfo { get; private set; }
    public string filterInfo { get; private set; }
    /// <summary>
    /// Position in SqlDataThread.accessParms of the department to query; it is also sent to the
    /// stored procedure as a string and used for the acronym in titles and filter text.
    /// </summary>
    public int fdNum { get; set; }
    public bool allowsDateRange { get; private set; }
    public string friendlyFormName { get; private set; }
    public bool allowsChooseDept { get; private set; }
    // IReportGenerator - Filters
    public bool allowsFormFilters { get; private set; }
    public string formFilterName { get; set; }
    public string selectedFormFilter { get; set; }
    public bool hasBoolFilter { get; private set; }
    public string boolFilterName { get; private set; }
    /// <summary>
    /// When true, SetFilterInfo and ToString append boolFilterName to their text.
    /// </summary>
    public bool boolFilterChecked { get; set; }

    /// <summary>
    /// Standard dispose pattern; SuppressFinalize skips finalization since the tables are already
    /// released here.
    /// </summary>
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases both tables and nulls the references, so a second call finds nothing left to
    /// dispose.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      if (reportDataTable != null) {
        reportDataTable.Dispose();
        reportDataTable = null;
      }
      if(myExcelData != null) { myExcelData.Dispose(); myExcelData = null; }
    }

    /// <summary>
    /// Configures the report to accept a date range and a department choice, with no form filter
    /// and no checkbox filter.
    /// </summary>
    public AmbulanceTransportDetails(bool showArchives = false) {
      this.allowsDateRange = true;
      this.allowsChooseDept = true;
      this.allowsFormFilters = false;
      this.hasBoolFilter = false;
      this.boolFilterName = "";
      this.friendlyFormName = "Ambulance Transport Details";
      formFilterName = "AmbulanceTransportDetails";
      this.showArchives = showArchives;
    }

    /// <summary>
    /// Chains to the other constructor first, so all report flags are set before the font is
    /// stored.
    /// </summary>
    public AmbulanceTransportDetails(Font displayFont, bool showArchives) : this(showArchives) {
      this.displayFont = displayFont;
    }

    /// <summary>
    /// Describes the export columns of myExcelData for DataToExcel. It returns false after showing
    /// a message when there are no rows, which makes ExportToExcel skip the export. myExcelData
    /// must already exist, so LoadData has to run first.
    /// </summary>
    public bool BuildExcelPrintGuide() {
      if (myExcelData.Rows.Count == 0) {
        TopMostMessageBox.Show("There are no rows of data to be printed." + Environment.NewLine +
                               "Please modify your search such that it finds information.");
        return false;
      }

      // Test columns
      int columnCount = 18;
      List<bool> columnTestList = new List<bool>();
      columnTestList.AddRange(new bool[] { true, true, true, true, true, true, true, true,
                                           true, true, true, true, true, true, true, true,
                                           true, true, true });
      // Remove dispatch time if site parameter isn't true
      if (!Boolean.Parse(SiteParameters.GetSiteParameterValue(0, "ShowDispatchTime", "False")[0])) {
        // Position 3 is "Dispatch Time" in the caption list below; turning it off and lowering the
        // count from 18 to 17 hides that column unless the site parameter parses as true.
        --columnCount;
        columnTestList[3] = false;
      }

      // All column captions (not just used columns)
      List<string> columnCaptionList = new List<string>();
      // Captions for the raw columns come from reportDataTable, where LoadData renames some of
      // them (RunNumber becomes "Run Number"). The others keep their column name as caption.
      // "Date", "Alarm Time" and "Dispatch Time" are literals because only the export table has
      // those columns. Each named column must exist in the stored procedure result, or indexing
      // returns null and .Caption throws.
      columnCaptionList.AddRange(new string[] { reportDataTable.Columns["RunNumber"].Caption,
                                                "Date",
                                                "Alarm Time",
                                                "Dispatch Time",
                                                reportDataTable.Columns["ActivityAddress"].Caption,
                                                reportDataTable.Columns["ActivityCity"].Caption,
                                                reportDataTable.Columns["ActivityState"].Caption,
                                                reportDataTable.Columns["ActivityZip"].Caption,
                                                reportDataTable.Columns["Vehicle"].Caption,
                                                reportDataTable.Columns["Enroute"].Caption,
                                                reportDataTable.Columns["On-Scene"].Caption,
                                                reportDataTable.Columns["To Hosp."].Caption,
                                                reportDataTable.Columns["At Hosp."].Caption,
                                                reportDataTable.Columns["Returning"].Caption,
                                                reportDataTable.Columns["In Quarters"].Caption,
                                                reportDataTable.Columns["StartMileage"].Caption,
                                                reportDataTable.Columns["EndMileage"].Caption,
                                                reportDataTable.Columns["HospitalName"].Caption });

      // Every export column is typed String, because CreateExcelTableFromData stores all values
      // already formatted as text.
      List<string> columnTypeList = new List<string>();
      columnTypeList.AddRange(new string[] { "String", // Run Number
                                             "String", "String", "String", "String", "String", "String", "String", "String", "String", "String",
                                             "String", "String", "String", "String", "String", "String", "String" });

      List<string> columnTypeFormatList = new List<string>();
      // The "HH:mm:ss" entries at positions 9 through 14 line up with Enroute through In Quarters
      // in the caption list.
      columnTypeFormatList.AddRange(new string[] { "", // Run Number
                                                   "", "", "", "", "", "", "", "", "HH:mm:ss", "HH:mm:ss", "HH:mm:ss", "HH:mm:ss", "HH:mm:ss", "HH:mm:ss", "", "", "" });

      // Widths, percentages and autosize modes are matched to columns by position, in caption-list
      // order.
      List<int> columnWidthList = new List<int>();
      columnWidthList.AddRange(new int[] { 100, // Run Number
                                           150, 100, 100, 150, 100, 30, 30, 50, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100 });

      List<float> columnPercentList = new List<float>();
      columnPercentList.AddRange(new float[] { 15, // Run Number
                                               10, 10, 10, 30, 20, 7, 7, 20, 10, 10, 10, 10, 10, 10, 10, 10, 100});

      List<DataGridViewAutoSizeColumnMode> columnAutosizeList = new List<DataGridViewAutoSizeColumnMode>();
      columnAutosizeList.AddRange(new DataGridViewAutoSizeColumnMode[] { DataGridViewAutoSizeColumnMode.AllCells, // Run Number
                                                                         DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells, 
                                                                         DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells, 
                                                                         DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
                                                                         DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells, 
                                                                         DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
                                                                         DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
                                                                         DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
                                                                         DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
                                                                         DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells});


      // The guide pairs each caption with its type, format, width and sizing; right alignment is
      // requested for column types the guide treats as numeric.
      printGuide = new DataTablePrintGuide(columnCount, columnTestList, columnCaptionList, columnTypeList,
                                           columnTypeFormatList, columnWidthList, columnAutosizeList,
                                           setRightAlignForDigitalColumnTypes: true, columnPercentList: columnPercentList);

      return true;
    }

    /// <summary>
    /// Describes the nine printed columns, where the status times and mileages have been merged
    /// into one "Times/Miles" column by Print. It checks reportDataTable rather than myExcelData,
    /// because printing works from the raw rows.
    /// </summary>
    public bool BuildPrintGuide() {
      if (reportDataTable.Rows.Count == 0) {
        TopMostMessageBox.Show("There are no rows of data to be printed." + Environment.NewLine +
                               "Please modify your search such that it finds information.");
        return false;
      }
      
      // Test columns 
      int columnCount = 9;
      List<bool> columnTestList = new List<bool>();
      columnTestList.AddRange(new bool[] { true, true, true, true, true, true, true, true,
                                           true, true, true, true, true, true, true, true });
      // Desired columns
      List<string> columnCaptionList = new List<string>();
      // "Times/Miles" is a literal because LoadData sets no caption for the merged column that
      // Print fills in.
      columnCaptionList.AddRange(new string[] { reportDataTable.Columns["RunNumber"].Caption,
                                                reportDataTable.Columns["ActivityAlarmTime"].Caption,
                                                reportDataTable.Columns["ActivityAddress"].Caption,
                                                reportDataTable.Columns["ActivityCity"].Caption,
                                                reportDataTable.Columns["ActivityState"].Caption,
                                                reportDataTable.Columns["ActivityZip"].Caption,
                                                reportDataTable.Columns["Vehicle"].Caption,
                                                "Times/Miles",
                                                reportDataTable.Columns["HospitalName"].Caption});

      List<string> columnTypeList = new List<string>();
      // Only the alarm time is typed DateTime, so it is formatted as a full date and time; the
      // other printed columns are text.
      columnTypeList.AddRange(new string[] { "String", // Run Number
                                             "DateTime", "String", "String", "String", "String", "String", "String", "String", "String", "String" });

      List<string> columnTypeFormatList = new List<string>();
      columnTypeFormatList.AddRange(new string[] { "", // Run Number
                                                   "yyyy/MM/dd HH:mm:ss", "", "", "", "", "", "HH:mm:ss", "HH:mm:ss", "HH:mm:ss", "HH:mm:ss", "HH:mm:ss", "HH:mm:ss", "", "", "" });

      List<int> columnWidthList = new List<int>();
      // The 200 width belongs to the Times/Miles column, which holds six lines of text per row.
      columnWidthList.AddRange(new int[] { 100, // Run Number
                                           150, 150, 100, 50, 50, 100, 200,
                                           150});

      List<float> columnPercentList = new List<float>();
      columnPercentList.AddRange(new float[] { 10, // Run Number
                                               15, 15, 10, 5, 5, 5, 10, 10, 10, 10, 10, 10, 10, 10, 10 });

      List<DataGridViewAutoSizeColumnMode> columnAutosizeList = new List<DataGridViewAutoSizeColumnMode>();
      columnAutosizeList.AddRange(new DataGridViewAutoSizeColumnMode[] { DataGridViewAutoSizeColumnMode.AllCells, // Run Number
                                                                         DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells, 
                                                                         DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells, 
                                                                         DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
                                                                         DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells, 
                                                                         DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
                                                                         DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
                                                                         DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
                                                                         DataGridViewAutoSizeColumnMode.AllCells});


      printGuide = new DataTablePrintGuide(columnCount, columnTestList, columnCaptionList, columnTypeList,
                                           columnTypeFormatList, columnWidthList, columnAutosizeList,
                                           setRightAlignForDigitalColumnTypes: true, columnPercentList: columnPercentList);

      return true;
    }

    /// <summary>
    /// ExportToExcel copies the current DefaultView into a new table, so the exporter receives rows
    /// in the view's current sort and filter order.
    /// </summary>
    public void ExportToExcel() {
      if (BuildExcelPrintGuide()) {
        string filters = BuildFilterString();
        DataTable exportReportDataTable = myExcelData.DefaultView.ToTable();

        // The exporter is disposed as soon as Execute returns; the title carries the department
        // acronym looked up from fdNum.
        using (DataToExcel export = new DataToExcel(dateInfo, filters, Environment.UserName, exportReportDataTable,
                                                    printGuide, "Ambulance Transport Details: " + SiteParameters.GetFDAcronym(fdNum),
                                                    "Xport Details", "", true)) {
          export.Execute();
        }
      }
    }

    /// <summary>
    /// Print works on a copy, so the column edits below leave reportDataTable intact for later
    /// exports.
    /// </summary>
    public void Print() {
      if (BuildPrintGuide()) {
        string filters = BuildFilterString();
        // DefaultView.ToTable returns a new table; setting TimesMiles and removing columns here
        // does not touch the source rows.
        DataTable printReportDataTable = reportDataTable.DefaultView.ToTable();
        // Remove some columns we don't use. Get better times and mile columns. 
        foreach (DataRow row in printReportDataTable.Rows) {
          // Builds six lines of labelled times with mileages beside the hospital legs, for example
          // "To Hosp.:    14:30:00 / 1023". A null mileage prints as empty, since DBNull.ToString
          // is empty. The stored procedure result must include a TimesMiles column to receive this
          // text.
          row["TimesMiles"] = "Enroute:     " + GoodTime(row["Enroute"]) + "\n" +
                              "On-Scene:    " + GoodTime(row["On-Scene"]) + "\n" +
                              "To Hosp.:    " + GoodTime(row["To Hosp."]) + " / " + row["StartMileage"].ToString() + "\n" +
                              "At Hosp.:    " + GoodTime(row["At Hosp."]) + " / " + row["EndMileage"].ToString() + "\n" +
                              "Returning:   " + GoodTime(row["Returning"]) + "\n" +
                              "In Quarters: " + GoodTime(row["In Quarters"]);
        }
        // Go from the end, so we don't mess-up indexing
        printReportDataTable.Columns.RemoveAt(15);
        // Removing positions 15 down to 8 drops eight columns; this depends on the stored
        // procedure's column order placing the merged source columns at those positions.
        printReportDataTable.Columns.RemoveAt(14);
        printReportDataTable.Columns.RemoveAt(13);
        printReportDataTable.Columns.RemoveAt(12);
        printReportDataTable.Columns.RemoveAt(11);
        printReportDataTable.Columns.RemoveAt(10);
        printReportDataTable.Columns.RemoveAt(9);
        printReportDataTable.Columns.RemoveAt(8);

        // The same department title is passed for both title arguments; the printer is disposed
        // after Execute.
        using (PrintDataTable printReportData = new PrintDataTable(dateInfo, filters, Environment.UserName,
                                                                   printReportDataTable, printGuide,
                                                                   "Ambulance Transport Details: " + SiteParameters.GetFDAcronym(fdNum),
                                                                   "Ambulance Transport Details: " + SiteParameters.GetFDAcronym(fdNum),
                                                                   PrintDataTable.PRINTTYPE.Print, "")) {
          printReportData.Execute();
        }
      }
    }

    /// <summary>
    /// Formats a value as a 24-hour time. Null and DBNull give an empty string, and a DateTime is
    /// formatted directly. Any other value is parsed as text in the current culture: "14:02:10"
    /// parses with today's date and gives "14:02:10", while unparseable text throws
    /// FormatException.
    /// </summary>
    private string GoodTime(object o) {
      // Check for null or DBNull
      if (o == null || o.GetType() == typeof(DBNull)) {
          return "";
      }
      // check if DateTime
      if (o is DateTime) {
          return ((DateTime)o).ToString("HH:mm:ss");
      }
      // Try to convert string to DateTime using the current culture
      return DateTime.Parse(o.ToString(), CultureInfo.CurrentCulture).ToString("HH:mm:ss");
    }

    /// <summary>
    /// Its result is what both exporters receive as filter text, not the filterInfo built by
    /// SetFilterInfo.
    /// </summary>
    private string BuildFilterString() {
      return "";
    }

    /// <summary>
    /// SetDateInfo adds 23:59:59 to the end date so that a midnight end date covers the whole final
    /// day. Both ends are shown with the culture's short date pattern "d".
    /// </summary>
    public void SetDateInfo(DateTime start, DateTime end) {
      this.startDate = start;
      this.endDate = end + new TimeSpan(23, 59, 59);

      this.dateInfo = this.startDate.ToString("d") + " to " + this.endDate.ToString("d");
    }

    public void SetFilterInfo() {
      // AppendLine ends each line with Environment.NewLine; the Replace below turns those into
      // bare "\n" line breaks.
      StringBuilder sb = new StringBuilder();
      sb.AppendLine(string.Format("Filtered by: {0}", SiteParameters.GetFDAcronym(fdNum)));
      if(boolFilterChecked) { sb.AppendLine(boolFilterName); }
      filterInfo = sb.ToString().Replace(Environment.NewLine,"\n");
    }

    private void PopulateFilterInfo() {
    }

    /// <summary>
    /// LoadData disposes the previous table, queries the chosen department, patches linked
    /// addresses, sets captions, and finally rebuilds the export table.
    /// </summary>
    public void LoadData() {
      if (!string.IsNullOrWhiteSpace(selectedFormFilter)) {
        PopulateFilterInfo();
      }
      bool cloneDone = false;
      // The old table is disposed before it is replaced, so repeated loads do not hold earlier
      // results.
      if (reportDataTable != null) { reportDataTable.Dispose(); }
      reportDataTable = new DataTable(); // Create after a possible clone
      addressInfo = new DataSet();
      // The DataSet is disposed when the block ends; the field keeps the disposed instance until
      // the next LoadData.
      using (addressInfo) {
        // i tracks the position in accessParms, and only the entry equal to fdNum is queried, so
        // at most one database contributes rows. If none matches, reportDataTable stays an empty
        // table with no columns.
        int i = -1;
        // Get data from each FD's data database and aggregate it
        foreach (ServerAccess sa in SqlDataThread.accessParms) {
          i++;
          if (i == fdNum) {
            using (SqlDataThread thread = new SqlDataThread(sa)) {
              addressInfo.Clear();
              // Passes the department index as a string plus the start and end of the range;
              // results land in a table named "Addresses".
              thread.FillDataAdapterFromStoredProcWithArguments("GetAmboXprtDetails", addressInfo, "Addresses",
                  i.ToString(), startDate, endDate);
              if (addressInfo.Tables.Count > 0) {
                if (!cloneDone) {
                  // Clone copies only the schema, once; ImportRow then copies each row's values
                  // and row state into the new table.
                  reportDataTable = addressInfo.Tables[0].Clone();
                  cloneDone = true;
                }
                foreach (DataRow dataRow in addressInfo.Tables[0].Rows) {
                  reportDataTable.ImportRow(dataRow);
                }
              }
            }
          }
        }
      }

      // Align columns with our DataTable printing
      if (reportDataTable != null) {
        // Go though each row. If MasterCatalog is not null, check the trauma call for address details
        foreach (DataRow row in reportDataTable.Rows) {
          // A non-null MasterCatalog is an index into accessParms for the database holding the
          // linked trauma call, and MasterIdx identifies that call. A value that is not an integer
          // makes int.Parse throw; an index outside the list makes the lookup throw.
          if (!(row["MasterCatalog"] is DBNull)) {
            int masterCat = int.Parse(row["MasterCatalog"].ToString());
            // A new SqlDataThread is opened for each linked row, so the number of extra queries
            // equals the number of linked transports.
            using (SqlDataThread thread = new SqlDataThread(SqlDataThread.accessParms[masterCat])) {
              DataSet masterTemp = new DataSet();
              thread.FillDataAdapterFromStoredProcWithArguments("GetTraumaCallMasterInfo", masterTemp, "Addresses",
                  row["MasterIdx"], showArchives);
              // With exactly one table holding at least one row, the first row's address
              // overwrites the transport's own address; anything else leaves the address
              // unchanged.
              if (masterTemp.Tables.Count == 1 && masterTemp.Tables[0].Rows.Count > 0) {
                row["ActivityAddress"] = masterTemp.Tables[0].Rows[0]["ActivityAddress"];
                row["ActivityCity"] = masterTemp.Tables[0].Rows[0]["ActivityCity"];
                row["ActivityState"] = masterTemp.Tables[0].Rows[0]["ActivityState"];
                row["ActivityZip"] = masterTemp.Tables[0].Rows[0]["ActivityZip"];
              }
              // Each per-row DataSet is disposed before the next row is handled.
              masterTemp.Dispose();
              masterTemp = null;
            }
          }

        }
      }

      // The column check skips captioning when no result table came back; otherwise every named
      // column must exist, or the lookup yields null and setting Caption throws.
      if (reportDataTable != null && reportDataTable.Columns.Count > 0) {
        reportDataTable.Columns["RunNumber"].Caption = "Run Number";
        reportDataTable.Columns["ActivityAlarmTime"].Caption = "Incident Time";
        reportDataTable.Columns["ActivityAddress"].Caption = "Address";
        reportDataTable.Columns["ActivityCity"].Caption = "City";
        reportDataTable.Columns["ActivityState"].Caption = "State";
        reportDataTable.Columns["ActivityZip"].Caption = "Zip";
        reportDataTable.Columns["StartMileage"].Caption = "Start Mi.";
        reportDataTable.Columns["EndMileage"].Caption = "End Mi.";
        reportDataTable.Columns["HospitalName"].Caption = "Destination";
      }

      // Runs after the addresses are patched and before the export copy, so any rule applied here
      // would reach both printing and export.
      ProcessAgainstRules(reportDataTable);

      // Must come last so the export table carries the replaced addresses.
      CreateExcelTableFromData();
    }

    /// <summary>
    /// Column names match the caption list in BuildExcelPrintGuide position for position; every
    /// column holds text.
    /// </summary>
    private void CreateExcelTableFromData() {
      if (myExcelData != null) { myExcelData.Dispose(); myExcelData = null; }
      myExcelData = new DataTable();
      myExcelData.Columns.Add("Run Number", typeof(string));
      myExcelData.Columns.Add("Date", typeof(string));
      myExcelData.Columns.Add("Alarm Time", typeof(string));
      myExcelData.Columns.Add("Dispatch Time", typeof(string));
      myExcelData.Columns.Add("Address", typeof(string));
      myExcelData.Columns.Add("City", typeof(string));
      myExcelData.Columns.Add("State", typeof(string));
      myExcelData.Columns.Add("Zip", typeof(string));
      myExcelData.Columns.Add("Vehicle", typeof(string));
      myExcelData.Columns.Add("Enroute", typeof(string));
      myExcelData.Columns.Add("On-Scene", typeof(string));
      myExcelData.Columns.Add("To Hosp.", typeof(string));
      myExcelData.Columns.Add("At Hosp.", typeof(string));
      myExcelData.Columns.Add("Returning", typeof(string));
      myExcelData.Columns.Add("In Quarters", typeof(string));
      myExcelData.Columns.Add("Start Mi.", typeof(string));
      myExcelData.Columns.Add("End Mi.", typeof(string));
      myExcelData.Columns.Add("Destination", typeof(string));

      // One export row per report row, in the same order.
      foreach (DataRow row in reportDataTable.Rows) {
        DataRow newRow = myExcelData.NewRow();
        // ActivityAlarmTime must hold a parseable value, because DateTime.Parse throws on anything
        // else. A null DispatchTime exports as blank. Parsing uses the current culture.
        DateTime alarm = DateTime.Parse(row["ActivityAlarmTime"].ToString());
        newRow["Run Number"] = row["RunNumber"];
        // In the custom format, "/" is replaced by the current culture's date separator; an alarm
        // at 14:02:10 gives Alarm Time "14:02:10".
        newRow["Date"] = alarm.ToString("yyyy/MM/dd");
        newRow["Alarm Time"] = alarm.ToString("HH:mm:ss");
        newRow["Dispatch Time"] = GoodTime(row["DispatchTime"]);
        newRow["Address"] = row["ActivityAddress"];
        newRow["City"] = row["ActivityCity"];
        newRow["State"] = row["ActivityState"];
        newRow["Zip"] = row["ActivityZip"];
        newRow["Vehicle"] = row["Vehicle"];
        newRow["Start Mi."] = row["StartMileage"];
        newRow["End Mi."] = row["EndMileage"];
        newRow["Destination"] = row["HospitalName"];
        // DateTime.MinValue is the no-time marker: whenever the helper returns it, the cell is
        // left blank rather than showing 00:00:00.
        DateTime times = TestObjects.TestDateTimeData(row["Enroute"], DateTime.MinValue);
        newRow["Enroute"] = times == DateTime.MinValue ? "" : times.ToString("HH:mm:ss");
        times = TestObjects.TestDateTimeData(row["On-Scene"], DateTime.MinValue);
        newRow["On-Scene"] = times == DateTime.MinValue ? "" : times.ToString("HH:mm:ss");
        times = TestObjects.TestDateTimeData(row["To Hosp."], DateTime.MinValue);
        newRow["To Hosp."] = times == DateTime.MinValue ? "" : times.ToString("HH:mm:ss");
        times = TestObjects.TestDateTimeData(row["At Hosp."], DateTime.MinValue);
        newRow["At Hosp."] = times == DateTime.MinValue ? "" : times.ToString("HH:mm:ss");
        times = TestObjects.TestDateTimeData(row["Returning"], DateTime.MinValue);
        newRow["Returning"] = times == DateTime.MinValue ? "" : times.ToString("HH:mm:ss");
        times = TestObjects.TestDateTimeData(row["In Quarters"], DateTime.MinValue);
        newRow["In Quarters"] = times == DateTime.MinValue ? "" : times.ToString("HH:mm:ss");
        myExcelData.Rows.Add(newRow);
      }
    }

    // Any data modifications that shouldn't be stored in the DB at all for this report go here
    private void ProcessAgainstRules(DataTable data) {
      // A null or empty table returns at once.
      if (data == null || data.Rows.Count == 0) {
        return;
      }

      // The report has no special logic. Keep this code if that changes!
      for (int i = data.Rows.Count - 1; i >= 0; i--) {
        DataRow row = data.Rows[i];
      }
    }

    public void EditFilters() {
    }

    /// <summary>
    /// ToString gives the report name, a colon and the selected form filter, plus ", " and
    /// boolFilterName when the checkbox is set. For example, filter "X" with the checkbox set
    /// yields "Ambulance Transport Details: X, " followed by boolFilterName. A null filter formats
    /// as empty text.
    /// </summary>
    public override string ToString() {
      StringBuilder sb = new StringBuilder();
      sb.Append(friendlyFormName);
      sb.Append(string.Format(": {0}", selectedFormFilter));
      if(boolFilterChecked) { sb.Append(string.Format(", {0}", boolFilterName)); }
      return sb.ToString();
    }
  }
}
