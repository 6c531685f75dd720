/*
 * Builds a first-in vehicle report for one department and sends it to a printer or an Excel
 * export. A caller sets fdNum and calls SetDateInfo, then LoadData. LoadData fills reportDataTable
 * from the department chosen by fdNum, adds the other agencies and master-call addresses to each
 * row, relabels columns and derives the all-text myExcelData table. Print and ExportToExcel each
 * build a DataTablePrintGuide first and stop with a message when no rows were loaded. Both rely on
 * captions that LoadData sets, so they must run after it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;


using WELRITRO.Common;
using WELRITRO.BL.Data.SqlData;

namespace WELRITRO.BL.Data.Reports
{
    //   =======================================
    //    Report Class
    //   =======================================
    public class FirstInVehicleData : IReportGenerator, IDisposable
    {
        /// <summary>
        /// Receives each stored-procedure result in LoadData; the using block there disposes it, so
        /// it holds nothing usable afterward.
        /// </summary>
        private DataSet addressInfo;
        /// <summary>
        /// All-text copy of reportDataTable, one row per report row, rebuilt by
        /// CreateExcelTableFromData and read by the Excel export; it stays null until a load
        /// returns rows.
        /// </summary>
        private DataTable myExcelData;
        /// <summary>
        /// Given the same fifteen text columns as myExcelData in CreateExcelTableFromData, with no
        /// rows added there.
        /// </summary>
        private DataTable myPrintData;

        /// <summary>
        /// Report data
        /// </summary>
        public DataTablePrintGuide printGuide { get; private set; }
        /// <summary>
        /// Rows from the stored procedure, with SupportAgencies and address fields rewritten and
        /// captions relabelled by LoadData; Print reads it through its default view.
        /// </summary>
        public DataTable reportDataTable { get; private set; }
        public DateTime startDate { get; private set; }
        /// <summary>
        /// SetDateInfo sets this to the chosen end day plus 23:59:59, so the query covers that
        /// whole day.
        /// </summary>
        public DateTime endDate { get; private set; }
        /// <summary>
        /// Date range text built by SetDateInfo and passed as the heading to both print and export.
        /// </summary>
        public string dateInfo { get; private set; }
        /// <summary>
        /// Set by SetFilterInfo; Print and ExportToExcel pass BuildFilterString's text instead of
        /// this.
        /// </summary>
        public string filterInfo { get; private set; }
        /// <summary>
        /// Position of the department in SqlDataThread.accessParms; LoadData queries only that
        /// entry, and report titles and filter text use its acronym.
        /// </summary>
        public int fdNum { get; set; }

        // optional override prop
        public Font displayFont;

        /// <summary>
        /// Capability flags set once in the constructor and read by the caller to decide which
        /// inputs to offer.
        /// </summary>
        public bool allowsDateRange { get; private set; }
        public string friendlyFormName { get; private set; }
        public bool allowsChooseDept { get; private set; }
        public bool allowsFormFilters { get; private set; }
        public string formFilterName { get; set; }
        public string selectedFormFilter { get; set; }
        public bool hasBoolFilter { get; private set; }
        public string boolFilterName { get; private set; }
        /// <summary>
        /// When true, SetFilterInfo and ToString append boolFilterName, which the constructor sets
        /// to an empty string.
        /// </summary>
        public bool boolFilterChecked { get; set; }

        /// <summary>
        /// Passed to GetTraumaCallMasterInfo when LoadData looks up a master call's address.
        /// </summary>
        private bool showArchives = false;

        /// <summary>
        /// Dispose, so we really get rid of our DataTables
        /// </summary>
        public void Dispose()
        {
            // Hands off to Dispose(bool) and tells the garbage collector that it need not finalize
            // this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes whichever of the three tables exist; addressInfo is not touched because
        /// LoadData's using block already disposes it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (reportDataTable != null)
                reportDataTable.Dispose();
            if (myExcelData != null)
                myExcelData.Dispose();
            if (myPrintData != null)
                myPrintData.Dispose();
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public FirstInVehicleData(bool showArchives = false)
        {
            // defaults
            this.allowsDateRange = true;
            // Date range and department choice are offered; form filters and the boolean filter
            // are off, so boolFilterName stays empty.
            this.allowsChooseDept = true;
            this.allowsFormFilters = false;
            this.hasBoolFilter = false;
            this.boolFilterName = "";
            this.friendlyFormName = "First-In Vehicle";
            this.formFilterName = "FirstInVehicleData";
            // Kept for the master-address lookup in LoadData.
            this.showArchives = showArchives;
        }

        /// <summary>
        /// Default constructor, with a display font override
        /// </summary>
        /// <param name="displayFont"></param>
        public FirstInVehicleData(Font displayFont, bool showArchives) : this(showArchives) { this.displayFont = displayFont; }

        /// <summary>
        /// Builds the guide for the Excel export, laid out like the fifteen columns of myExcelData.
        /// It shows a message and returns false when myExcelData is missing or empty, which holds
        /// until a load finds rows. Header captions come from reportDataTable, so LoadData's
        /// relabelling must have run.
        /// </summary>
        public bool BuildExcelPrintGuide()
        {
            if (myExcelData == null || myExcelData.Rows.Count == 0)
            {
                TopMostMessageBox.Show("There are no rows of data to be printed." + Environment.NewLine +
                                              "Please modify your search such that it finds information.");
                return false;
            }

            // Fifteen matches the fifteen headers below and the fifteen columns
            // CreateExcelTableFromData adds.
            int nCols = 15;
            List<bool> colsToPrint = new List<bool>();
            List<string> headers = new List<string>();
            List<string> headerDataTypes = new List<string>();
            List<string> formatStrings = new List<string>();
            List<int> colWidths = new List<int>();
            List<float> percentages = new List<float>();
            List<DataGridViewAutoSizeColumnMode> mode = new List<DataGridViewAutoSizeColumnMode>();

            // The per-column lists here are longer than the header list; DataTablePrintGuide
            // receives them as they stand.
            colsToPrint.AddRange(new bool[]
                { true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true });

            // The site value is read as text, and bool.Parse throws unless it is True or False in
            // any letter case. When it is False, the count drops from 15 to 14 and index 3, the
            // Dispatch Time header, is marked not to print; the default "False" takes this path.
            if (!bool.Parse(SiteParameters.GetSiteParameterValue(0, "ShowDispatchTime", "False")[0]))
            {
                nCols--;
                colsToPrint[3] = false;
            }

            // Date, Alarm Time and Dispatch Time are written out because those columns exist only
            // in myExcelData; the other captions are those LoadData assigned, or the column name
            // where it assigned none.
            headers.AddRange(new string[] {
             reportDataTable.Columns["RunNumber"].Caption,
             "Date",
             "Alarm Time",
             "Dispatch Time",
             reportDataTable.Columns["SupportAgencies"].Caption,
             reportDataTable.Columns["ActivityReason"].Caption,
             reportDataTable.Columns["ActivityAddress"].Caption,
             reportDataTable.Columns["ActivityCity"].Caption,
             reportDataTable.Columns["ActivityState"].Caption,
             reportDataTable.Columns["ActivityZip"].Caption,
             reportDataTable.Columns["Vehicle"].Caption,
             reportDataTable.Columns["VehicleType"].Caption,
             reportDataTable.Columns["Enroute"].Caption,
             reportDataTable.Columns["On-Scene"].Caption,
             reportDataTable.Columns["ResponseMinutes"].Caption
         });

            headerDataTypes.AddRange(new string[]
            { "String", "String", "String", "String", "String","String", "String", "String",
                                      "String", "String", "String", "String", "String", "String", "String", "String", "String", "String", "String",
                                      "String" });
            formatStrings.AddRange(new string[] { "", "", "", "", "", "", "", "", "", "", "", "HH:mm:ss", "HH:mm:ss", "HH:mm:ss", "HH:mm:ss", "HH:mm:ss", "HH:mm:ss", "", "", "" });

            colWidths.AddRange(new int[]
                { 100, 150, 150, 150, 100, 150, 150, 100, 30, 30, 50, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, });
            percentages.AddRange(new float[]
                { 15, 10, 10, 10, 30, 30, 30, 20, 7, 7, 20, 10, 10, 10, 10, 10, 10, 10, 10, 100 });
            mode.AddRange(new DataGridViewAutoSizeColumnMode[]
                        { DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
              DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
              DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
              DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
              DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
              DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
              DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
              DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells});
            printGuide = new DataTablePrintGuide(nCols, colsToPrint, headers, headerDataTypes, formatStrings, colWidths, mode, true, percentages);
            return true;
        }

        /// <summary>
        /// Build the print guide.
        /// </summary>
        /// <returns></returns>
        public bool BuildPrintGuide()
        {
            // Lays out thirteen columns for Print, which keeps thirteen columns after removing
            // four from its copy of the report table. No rows shows a message and returns false.
            // LoadData relabels captions only when rows were found, so a nonzero count means the
            // captions read below are set.
            if (reportDataTable.Rows.Count == 0)
            {
                TopMostMessageBox.Show("There are no rows of data to be printed." + Environment.NewLine +
                                              "Please modify your search such that it finds information.");
                return false;
            }

            int nCols = 13;
            List<bool> colsToPrint = new List<bool>();
            List<string> headers = new List<string>();
            List<string> headerDataTypes = new List<string>();
            List<string> formatStrings = new List<string>();
            List<int> colWidths = new List<int>();
            List<float> percentages = new List<float>();
            List<DataGridViewAutoSizeColumnMode> mode = new List<DataGridViewAutoSizeColumnMode>();

            colsToPrint.AddRange(new bool[]
                { true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true });
            headers.AddRange(new string[]
                { reportDataTable.Columns["RunNumber"].Caption,
                                     reportDataTable.Columns["SupportAgencies"].Caption,
                                     reportDataTable.Columns["ActivityAlarmTime"].Caption,
                                     reportDataTable.Columns["ActivityReason"].Caption,
                                     reportDataTable.Columns["ActivityAddress"].Caption,
                                     reportDataTable.Columns["ActivityCity"].Caption,
                                     reportDataTable.Columns["ActivityState"].Caption,
                                     reportDataTable.Columns["ActivityZip"].Caption,
                                     reportDataTable.Columns["Vehicle"].Caption,
                                     reportDataTable.Columns["VehicleType"].Caption,
                                     reportDataTable.Columns["Enroute"].Caption,
                                     reportDataTable.Columns["On-Scene"].Caption,
                                     reportDataTable.Columns["ResponseMinutes"].Caption
                                });
            // ActivityAlarmTime, Enroute and On-Scene are typed DateTime here, and formatStrings
            // gives Alarm Time a full date and time pattern.
            headerDataTypes.AddRange(new string[]
                { "String", "String", "DateTime", "String", "String","String", "String", "String",
                                      "String", "String", "DateTime", "DateTime", "String" });
            formatStrings.AddRange(new string[] { "", "", "yyyy/MM/dd HH:mm:ss", "", "", "", "", "", "", "HH:mm:ss", "HH:mm:ss", "HH:mm:ss", "HH:mm:ss", "HH:mm:ss", "HH:mm:ss", "", "", "" });

            colWidths.AddRange(new int[]
                { 130, 150, 150, 150, 150, 100, 50,60,
                                   100, 150,100,100,100 });
            percentages.AddRange(new float[]
                { 10,15,15,15,15,10,5,5,
                                    5, 10,10,10,10,  10, 10, 10, 10, 10 });
            mode.AddRange(new DataGridViewAutoSizeColumnMode[]
                        { DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
                  DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
                  DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
                  DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
                  DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
                  DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
                  DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells});
            printGuide = new DataTablePrintGuide(nCols, colsToPrint, headers, headerDataTypes, formatStrings, colWidths, mode, true, percentages);
            return true;
        }

        /// <summary>
        /// Export the report data to Excel.
        /// </summary>
        public void ExportToExcel()
        {

            // The Excel guide is built first, so nothing is exported when no rows were loaded; the
            // export then works on a copy of myExcelData's default view.
            if (this.BuildExcelPrintGuide())
            {
                // BuildFilterString returns an empty string, so the export carries no filter text.
                string filterString = BuildFilterString();
                DataTable excelData = myExcelData.DefaultView.ToTable();
                // The sheet title ends with the acronym of the department at position fdNum.
                using (DataToExcel output = new DataToExcel(this.dateInfo, filterString, Environment.UserName, excelData,
                                                            this.printGuide, "First-In Vehicle Report : " + SiteParameters.GetFDAcronym(this.fdNum), "First-In Vehicles", "", true))
                {
                    output.Execute();
                }
            }
        }

        /// <summary>
        /// Prints a copy of reportDataTable once BuildPrintGuide succeeds, with the same empty
        /// filter text as the export.
        /// </summary>
        public void Print()
        {

            if (BuildPrintGuide())
            {
                string filterString = BuildFilterString();
                // ToTable copies the view into a new table, so removing columns below leaves
                // reportDataTable intact.
                DataTable printData = reportDataTable.DefaultView.ToTable();
                // Columns go from index 16 down to 13 so each removal leaves the lower indices in
                // place; removing 13 first would shift the others down. A 17-column table is left
                // with its first 13.
                printData.Columns.RemoveAt(16);
                printData.Columns.RemoveAt(15);
                printData.Columns.RemoveAt(14);
                printData.Columns.RemoveAt(13);

                using (PrintDataTable print = new PrintDataTable(this.dateInfo, filterString, Environment.UserName, printData,
                                                                 this.printGuide, "First-In Vehicle Report : " + SiteParameters.GetFDAcronym(this.fdNum),
                                                                 "First-In Vehicle Report : " + SiteParameters.GetFDAcronym(this.fdNum), PrintDataTable.PRINTTYPE.Print, ""))
                {
                    print.Execute();
                }
            }
        }

        /// <summary>
        /// Formats a cell as HH:mm:ss: null or DBNull gives an empty string, a DateTime is
        /// formatted directly, and anything else is first parsed in the current culture, which
        /// throws FormatException on text that is not a date. For example, a DateTime at 19:05:30
        /// gives "19:05:30".
        /// </summary>
        private string GoodTime(object o)
        {
            if (o == null || o.GetType() == typeof(DBNull))
                return "";
            else if (o is DateTime)
                return ((DateTime)o).ToString("HH:mm:ss");
            else
                return DateTime.Parse(o.ToString(), CultureInfo.CurrentCulture).ToString("HH:mm:ss");
        }

        /// <summary>
        /// Returns an empty string on every call, so Print and ExportToExcel pass no filter text.
        /// </summary>
        private string BuildFilterString()
        {
            return "";
        }

        /// <summary>
        /// This gets called to provide the object with the dates that
        /// were selected by the user.
        /// </summary>
        /// <param name="start">Start date</param>
        /// <param name="end">End date</param>
        public void SetDateInfo(DateTime start, DateTime end)
        {
            startDate = start;
            // Adding 23:59:59 to a midnight end date makes the range include the whole last day;
            // an end at 00:00:00 becomes 23:59:59 of that same day.
            endDate = end + new TimeSpan(23, 59, 59);
            // The "d" format is the current culture's short date pattern.
            dateInfo = startDate.ToString("d") + " to " + endDate.ToString("d");
        }

        public void SetFilterInfo()
        {
            // Builds one line naming the department's acronym, plus boolFilterName when the box is
            // checked. AppendLine ends each line with Environment.NewLine, which is then turned
            // into a bare line feed, so the text ends with one.
            StringBuilder temp = new StringBuilder();
            temp.AppendLine(string.Format("Filtered by: {0}", SiteParameters.GetFDAcronym(fdNum)));
            if (boolFilterChecked)
                temp.AppendLine(boolFilterName);
            filterInfo = temp.ToString().Replace(Environment.NewLine, "\n");
        }

        /// <summary>
        /// Has no body; LoadData calls it when a form filter is selected.
        /// </summary>
        private void PopulateFilterInfo() { }

        /// <summary>
        /// This methods builds all of the required info to build the report.
        /// </summary>
        public void LoadData()
        {
            // A selected form filter only triggers PopulateFilterInfo, so it does not change the
            // query.
            if (!string.IsNullOrWhiteSpace(selectedFormFilter))
                PopulateFilterInfo();

            // hasSchema makes the first returned table's schema the report schema; ImportRow then
            // copies the rows into it.
            bool hasSchema = false; //used to build the table
            // The previous table is disposed and replaced, so a reload starts empty; if no result
            // comes back, reportDataTable stays a table with no columns or rows.
            if (reportDataTable != null)
                reportDataTable.Dispose();
            reportDataTable = new DataTable();

            using (addressInfo = new DataSet())
            {
                // i counts entries in accessParms from zero. Only the entry whose position equals
                // fdNum is queried, so an fdNum out of range queries nothing.
                int i = -1;
                foreach (ServerAccess parms in SqlDataThread.accessParms)
                {
                    i++;
                    if (i != fdNum)
                        continue;

                    using (SqlDataThread sqlThread = new SqlDataThread(parms))
                    {
                        // Clear empties the shared DataSet before it is filled.
                        addressInfo.Clear();

                        // GetFirstInVehicleDetails receives the department position as text and
                        // the full date range.
                        sqlThread.FillDataAdapterFromStoredProcWithArguments("GetFirstInVehicleDetails",
                                                                             addressInfo, "Addresses", new object[] { i.ToString(), startDate, endDate });



                        if (addressInfo.Tables.Count > 0)
                        {
                            if (!hasSchema)
                            {
                                reportDataTable = addressInfo.Tables[0].Clone();
                                hasSchema = true;
                            }

                            foreach (DataRow row in addressInfo.Tables[0].Rows)
                                reportDataTable.ImportRow(row);
                        }
                    }
                }
            }

            // Add the departments using these units and relabel the columns
            if (reportDataTable != null && reportDataTable.Rows.Count > 0)
            {
                // For each row, builds the list of agencies for its call. When MasterCatalog is
                // set, the lookup switches to the master call's department and index, and that
                // department's short name is listed first.
                foreach (DataRow row in reportDataTable.Rows)
                {
                    int idCatalog = this.fdNum;
                    // idx, and MasterCatalog and MasterIdx when present, must hold integers;
                    // int.Parse throws on anything else.
                    int idIdx = int.Parse(row["idx"].ToString());
                    List<string> resources = new List<string>();

                    if (row["MasterCatalog"] is System.DBNull == false)
                    {
                        idCatalog = int.Parse(row["MasterCatalog"].ToString());
                        idIdx = int.Parse(row["MasterIdx"].ToString());
                        resources.Add(SiteParameters.GetFDShortName(idCatalog));
                    }
                    // i is incremented before use, so i - 1 is the zero-based position of the
                    // server, the same index GetFDAcronym receives.
                    int i = 0;
                    foreach (ServerAccess parms in SqlDataThread.accessParms)
                    {
                        i++;
                        using (SqlDataThread sqlThread = new SqlDataThread(parms))
                        {
                            // Every server is asked whether it holds this call; each one that
                            // returns at least one row adds its acronym.
                            using (DataSet ds = sqlThread.GetDuplicatedRunData(idCatalog, idIdx))
                            {
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    resources.Add(SiteParameters.GetFDAcronym(i - 1));
                                }
                            }

                        }
                    }
                    // Names are joined with CRLF, so a master short name plus two acronyms becomes
                    // three lines; an empty list leaves an empty string.
                    string otherAgencies = "";
                    foreach (string d in resources)
                    {
                        if (!String.IsNullOrEmpty(otherAgencies))
                            otherAgencies += "\r\n";
                        otherAgencies += d;

                    }
                    row["SupportAgencies"] = otherAgencies;
                    // For a call with a master, the address comes from the master record:
                    // MasterCatalog indexes accessParms directly, and GetTraumaCallMasterInfo
                    // receives MasterIdx and showArchives.
                    if (row["MasterCatalog"] is System.DBNull == false)
                    {
                        int id = int.Parse(row["MasterCatalog"].ToString());
                        using (SqlDataThread sqlThread = new SqlDataThread(SqlDataThread.accessParms[id]))
                        {
                            using (DataSet ds = new DataSet())
                            {
                                sqlThread.FillDataAdapterFromStoredProcWithArguments("GetTraumaCallMasterInfo",
                                                                                     ds,
                                                                                      "Addresses",
                                                                                     new object[] {row["MasterIdx"], showArchives});
                                // Fields are copied from the first row only when the result has
                                // exactly one table with rows; otherwise the row keeps its own
                                // address.
                                if (ds.Tables.Count == 1 && ds.Tables[0].Rows.Count > 0)
                                {

                                    row["ActivityAddress"] = ds.Tables[0].Rows[0]["ActivityAddress"];
                                    row["ActivityCity"] = ds.Tables[0].Rows[0]["ActivityCity"];
                                    row["ActivityState"] = ds.Tables[0].Rows[0]["ActivityState"];
                                    row["ActivityZip"] = ds.Tables[0].Rows[0]["ActivityZip"];

                                }

                            }


                        }
                    }

                }

            }

            // Captions are set only when rows exist; both print guides read them and return early
            // when there are no rows.
            if (reportDataTable != null && reportDataTable.Rows.Count > 0)
            {
                reportDataTable.Columns["RunNumber"].Caption = "Run Number";
                reportDataTable.Columns["SupportAgencies"].Caption = "Other Agencies Involved";
                reportDataTable.Columns["ActivityAlarmTime"].Caption = "Alarm Time";
                reportDataTable.Columns["ActivityReason"].Caption = "Nature of Call";
                reportDataTable.Columns["ActivityAddress"].Caption = "Address";
                reportDataTable.Columns["ActivityCity"].Caption = "City";
                reportDataTable.Columns["ActivityState"].Caption = "State";
                reportDataTable.Columns["ActivityZip"].Caption = "Zip";
                reportDataTable.Columns["VehicleType"].Caption = "Vehicle Type";
                reportDataTable.Columns["ResponseMinutes"].Caption = "Response (mins)";
            }
            //remove non-first responders
            if (reportDataTable != null && reportDataTable.Rows.Count > 0)
            {
                // ProcessAgainstRules runs before the Excel table is built, so a row it removed
                // would be absent from both outputs. Both steps are skipped for an empty result,
                // which leaves myExcelData untouched.
                ProcessAgainstRules(reportDataTable);
                CreateExcelTableFromData();
            }
        }

        /// <summary>
        /// Create the excel data table from the report data.
        /// </summary>
        private void CreateExcelTableFromData()
        {
            // Earlier tables are disposed before new ones replace them, so repeated loads do not
            // keep the old tables.
            myExcelData?.Dispose();
            myPrintData?.Dispose();

            myExcelData = new DataTable();
            myPrintData = new DataTable();

            // These fifteen text columns follow the header order in BuildExcelPrintGuide, where
            // index 3 is Dispatch Time.
            myExcelData.Columns.Add("Run Number", typeof(string));
            myExcelData.Columns.Add("Date", typeof(string));
            myExcelData.Columns.Add("Alarm Time", typeof(string));
            myExcelData.Columns.Add("Dispatch Time", typeof(string));
            myExcelData.Columns.Add("Other Agencies Involved", typeof(string));
            myExcelData.Columns.Add("Nature of Call", typeof(string));
            myExcelData.Columns.Add("Address", typeof(string));
            myExcelData.Columns.Add("City", typeof(string));
            myExcelData.Columns.Add("State", typeof(string));
            myExcelData.Columns.Add("Zip", typeof(string));
            myExcelData.Columns.Add("Vehicle", typeof(string));
            myExcelData.Columns.Add("Vehicle Type", typeof(string));
            myExcelData.Columns.Add("Enroute", typeof(string));
            myExcelData.Columns.Add("On-Scene", typeof(string));
            myExcelData.Columns.Add("Response Mins", typeof(string));

            // Rows keep the order of reportDataTable, and each value is copied over or turned into
            // text.
            foreach (DataRow row in reportDataTable.Rows)
            {
                DataRow newRow = myExcelData.NewRow();
                // ActivityAlarmTime must hold text that parses in the current culture. An empty
                // value makes DateTime.Parse throw a FormatException. A null DispatchTime exports
                // as blank.
                DateTime testAlarmTime = DateTime.Parse(row["ActivityAlarmTime"].ToString());

                newRow["Run Number"] = row["RunNumber"];
                newRow["Other Agencies Involved"] = row["SupportAgencies"];
                // Date and Alarm Time both come from the one parsed alarm value: a 19:05:30 alarm
                // gives "19:05:30" and its day in yyyy/MM/dd form.
                newRow["Date"] = testAlarmTime.ToString("yyyy/MM/dd");
                newRow["Alarm Time"] = testAlarmTime.ToString("HH:mm:ss");
                // TestDateTimeData falls back to DateTime.MinValue, and that value is written as
                // an empty cell; the same check is applied to Enroute and On-Scene.
                DateTime dispatchTime = TestObjects.TestDateTimeData(row["DispatchTime"], DateTime.MinValue);
                newRow["Dispatch Time"] = (dispatchTime == DateTime.MinValue) ? "" : dispatchTime.ToString("HH:mm:ss");
                newRow["Nature of Call"] = row["ActivityReason"];
                newRow["Address"] = row["ActivityAddress"];
                newRow["City"] = row["ActivityCity"];
                newRow["State"] = row["ActivityState"];
                newRow["Zip"] = row["ActivityZip"];
                newRow["Vehicle"] = row["Vehicle"];
                DateTime transTime = TestObjects.TestDateTimeData(row["Enroute"], DateTime.MinValue);
                newRow["Enroute"] = (transTime == DateTime.MinValue) ? "" : transTime.ToString("HH:mm:ss");
                transTime = TestObjects.TestDateTimeData(row["On-Scene"], DateTime.MinValue);
                newRow["On-Scene"] = (transTime == DateTime.MinValue) ? "" : transTime.ToString("HH:mm:ss");
                newRow["Response Mins"] = row["ResponseMinutes"];
                newRow["Vehicle Type"] = row["VehicleType"];
                myExcelData.Rows.Add(newRow);
            }

            // myPrintData gets the same column names and order as myExcelData.
            myPrintData.Columns.Add("Run Number", typeof(string));
            myPrintData.Columns.Add("Date", typeof(string));
            myPrintData.Columns.Add("Alarm Time", typeof(string));
            myPrintData.Columns.Add("Dispatch Time", typeof(string));
            myPrintData.Columns.Add("Other Agencies Involved", typeof(string));
            myPrintData.Columns.Add("Nature of Call", typeof(string));
            myPrintData.Columns.Add("Address", typeof(string));
            myPrintData.Columns.Add("City", typeof(string));
            myPrintData.Columns.Add("State", typeof(string));
            myPrintData.Columns.Add("Zip", typeof(string));
            myPrintData.Columns.Add("Vehicle", typeof(string));
            myPrintData.Columns.Add("Vehicle Type", typeof(string));
            myPrintData.Columns.Add("Enroute", typeof(string));
            myPrintData.Columns.Add("On-Scene", typeof(string));
            myPrintData.Columns.Add("Response Mins", typeof(string));
        }

        /// <summary>
        /// Some legacy requests are to remove medics from the call list. Likely to come up again, needed a structure to 
        /// switch the logic by department.
        /// </summary>
        /// <param name="data"></param>
        private void ProcessAgainstRules(DataTable data)
        {
            // Null or empty input returns at once.
            if (data == null || data.Rows.Count == 0)
            {
                return;
            }

            // Walks rows from last to first, so a row can be deleted without shifting the rows
            // still to be visited.
            for (int rowIndex = data.Rows.Count - 1; rowIndex >= 0; rowIndex--)
            {
                DataRow row = data.Rows[rowIndex];
            }
        }



        /// <summary>
        /// Has no body; allowsFormFilters is false for this report.
        /// </summary>
        public void EditFilters()
        {
        }

        /// <summary>
        /// Names the report for a list. With selectedFormFilter "A" and the box checked, it gives
        /// "First-In Vehicle: A, " because boolFilterName is empty; a null filter gives "First-In
        /// Vehicle: ".
        /// </summary>
        public override string ToString()
        {
            StringBuilder temp = new StringBuilder();
            temp.Append(friendlyFormName);
            temp.Append(string.Format(": {0}", selectedFormFilter));

            if (boolFilterChecked)
                temp.Append(string.Format(", {0}", boolFilterName));
            return temp.ToString();
        }
    }
}
