/*
 * Builds the first-in / last-out times report for one department over a date range and hands it to
 * a printer or to Excel. The caller sets fdNum, calls SetDateInfo and optionally SetFilterInfo,
 * then LoadData. LoadData runs GetFirstInLastOutVehicleDetails against the server at position
 * fdNum, folds the vehicle rows of each run into one row, adds elapsed-time text columns and
 * derives a second, all-text table for Excel. Print and ExportToExcel then build a
 * DataTablePrintGuide that matches their table and pass both to PrintDataTable or DataToExcel.
 * reportDataTable and myExcelData belong to this object; each LoadData replaces them and Dispose
 * releases them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows.Forms;
using WELRITRO.BL.Data.SqlData;
using WELRITRO.Common;

namespace WELRITRO.BL.Data.Reports
{
    /// <summary>
    /// Declares its options through the properties set in the constructor: a date range and a
    /// department choice, but no form filters and no bool filter.
    /// </summary>
    public class FirstInLastOut : IReportGenerator, IDisposable
    {
        #region Members

        #region Report Members
        /// <summary>
        /// Holds the raw procedure result only while LoadData runs; the using block there disposes
        /// it, though the field keeps the reference.
        /// </summary>
        private DataSet addressInfo;
        /// <summary>
        /// All-text table built from reportDataTable for the Excel export; it is rebuilt after each
        /// load that finds rows and set to null after a load that finds none.
        /// </summary>
        private DataTable myExcelData;
        public Font displayFont;
        public DataTablePrintGuide printGuide { get; private set; }
        /// <summary>
        /// One row per run number: the columns of the first result set plus four elapsed-time text
        /// columns that LoadData adds.
        /// </summary>
        public DataTable reportDataTable { get; private set; }
        /// <summary>
        /// startDate and endDate stay DateTime.MinValue until SetDateInfo runs, and LoadData sends
        /// them to the procedure unchanged.
        /// </summary>
        public DateTime startDate { get; private set; }
        public DateTime endDate { get; private set; }
        public string dateInfo { get; private set; }
        public string filterInfo { get; private set; }
        /// <summary>
        /// Position in SqlDataThread.accessParms of the server to query; the same number goes to
        /// the procedure as text and to SiteParameters.GetFDAcronym for titles and filter text.
        /// </summary>
        public int fdNum { get; set; }
        public bool allowsDateRange { get; private set; }
        public string friendlyFormName { get; private set; }
        public bool allowsChooseDept { get; private set; }
        public bool allowsFormFilters { get; private set; }
        public string formFilterName { get; set; }
        public string selectedFormFilter { get; set; }

        public bool hasBoolFilter { get; private set; }
        public string boolFilterName { get; private set; }
        public bool boolFilterChecked { get; set; }
        #endregion
        #endregion

        #region Methods

        #region Constructor and Dispose
        public FirstInLastOut()
        {
            allowsDateRange = true;
            allowsChooseDept = true;
            allowsFormFilters = false;
            hasBoolFilter = false;
            boolFilterName = "";
            friendlyFormName = "First-In / Last-Out Times";
            formFilterName = "FirstInLastOutVehicleData";
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the report options are set before the font
        /// is stored.
        /// </summary>
        public FirstInLastOut(Font displayFont) : this()
        {
            this.displayFont = displayFont;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the current instance
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Both tables are released whatever the value of disposing, and each field is set to
            // null, so a second call finds nothing left to free.
            if (reportDataTable != null)
            {
                reportDataTable.Dispose();
                reportDataTable = null;
            }
            if (myExcelData != null)
            {
                myExcelData.Dispose();
                myExcelData = null;
            }
        }
        #endregion

        #region Print Guides
        /// <summary>
        /// Build the printGuide parameters for this report
        /// The printGuide is an object that indicates how the columns in the DataTable
        /// should be displayed on the printed page.
        /// </summary>
        public bool BuildExcelPrintGuide()
        {
            // Tests myExcelData rather than reportDataTable because the export prints the flat
            // table; that table is null before any load and after a load with no rows.
            if (myExcelData == null || myExcelData.Rows.Count == 0)
            {
                TopMostMessageBox.Show("There are no rows of data to be printed." + Environment.NewLine +
                                   "Please modify your search such that it finds information.");
                return false;
            }

            int columnCount;
            List<bool> columnsToBePrinted = new List<bool>(); //Indicators of which columns to print
            List<string> columnHeadings = new List<string>(); //Headings for the columns.
            List<string> columnDataTypes = new List<string>(); //What type of data exists in this coolumn?
            List<string> columnDataFormats = new List<string>(); //Any data type formatting for this column?
            List<int> columnWidths = new List<int>(); //Base column widths, to be adjusted based on new page size.
            List<float> percentWidths = new List<float>(); //In the absence of a column width, what percentage of total width
            //should be applied to this column?
            List<DataGridViewAutoSizeColumnMode> _columnWidthCalculation = new List<DataGridViewAutoSizeColumnMode>();

            // The thirteen positions follow the thirteen columns CreateExcelTableFromData adds, in
            // the same order; the headings, formats, widths, percentages and size modes below are
            // indexed the same way.
            columnCount = 13;
            columnsToBePrinted.AddRange(new bool[] { true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true });

            // The first value of the ShowDispatchTime setting for site 0, with "False" as the
            // default, is parsed with bool.Parse, which throws on any text other than true or
            // false in any case. When the setting is false, the Dispatch Time column at position 3
            // is marked unprinted and the count drops from 13 to 12, while every other list keeps
            // its entry for that column.
            if (!bool.Parse(SiteParameters.GetSiteParameterValue(0, "ShowDispatchTime", "False")[0]))
            {
                columnCount--;
                columnsToBePrinted[3] = false;
            }

            // Captions are read from reportDataTable, where LoadData renamed them, and mixed with
            // fixed text for the date, alarm and dispatch columns that exist only in the Excel
            // table.
            columnHeadings.AddRange(new string[] { reportDataTable.Columns["RunNumber"].Caption, "Date", "Alarm Time", "Dispatch Time",
                reportDataTable.Columns["ActivityReason"].Caption,
                reportDataTable.Columns["ActivityAddress"].Caption,
                reportDataTable.Columns["ActivityCity"].Caption,
                reportDataTable.Columns["ActivityState"].Caption,
                reportDataTable.Columns["ActivityZip"].Caption,
                reportDataTable.Columns["Enroute"].Caption,
                reportDataTable.Columns["On Scene"].Caption,
                reportDataTable.Columns["Returning"].Caption,
                reportDataTable.Columns["In Quarters"].Caption});
            columnDataTypes.AddRange(new string[] { "String", "String", "String", "String", "String", "String", "String", "String", "String", "String", "String", "String", "String", "String", "String", "String", "String", "String", "String" });
            // HH:mm:ss is given for the four elapsed columns, whose cells already hold text made
            // in LoadData.
            columnDataFormats.AddRange(new string[] { "", "", "", "", "", "", "", "", "", "HH:mm:ss", "HH:mm:ss", "HH:mm:ss", "HH:mm:ss" });
            columnWidths.AddRange(new int[] { 100, 150, 150, 150, 100, 150, 150, 100, 30, 100, 100, 100, 100 });
            percentWidths.AddRange(new float[] { 15, 10, 10, 10, 30, 30, 30, 20, 7, 10, 10, 10, 10 });
            _columnWidthCalculation.AddRange(new System.Windows.Forms.DataGridViewAutoSizeColumnMode[] {
                     DataGridViewAutoSizeColumnMode.AllCells,
                     DataGridViewAutoSizeColumnMode.AllCells,
                     DataGridViewAutoSizeColumnMode.AllCells,
                     DataGridViewAutoSizeColumnMode.AllCells,
                     DataGridViewAutoSizeColumnMode.AllCells,
                     DataGridViewAutoSizeColumnMode.AllCells,
                     DataGridViewAutoSizeColumnMode.AllCells,
                     DataGridViewAutoSizeColumnMode.AllCells,
                     DataGridViewAutoSizeColumnMode.AllCells,
                     DataGridViewAutoSizeColumnMode.AllCells,
                     DataGridViewAutoSizeColumnMode.AllCells,
                     DataGridViewAutoSizeColumnMode.AllCells,
                     DataGridViewAutoSizeColumnMode.AllCells});

            printGuide = new DataTablePrintGuide(columnCount, columnsToBePrinted, columnHeadings, columnDataTypes, columnDataFormats,
                                                          columnWidths, _columnWidthCalculation, true, percentWidths);
            return true;
        }


        public bool BuildPrintGuide()
        {
            // Reads reportDataTable directly, so LoadData must have run first, because the table
            // is null before it does.
            if (reportDataTable.Rows.Count == 0)
            {
                TopMostMessageBox.Show("There are no rows of data to be printed." + Environment.NewLine +
                                   "Please modify your search such that it finds information.");
                return false;
            }

            int columnCount;
            List<bool> columnsToBePrinted = new List<bool>(); //Indicators of which columns to print
            List<string> columnHeadings = new List<string>(); //Headings for the columns.
            List<string> columnDataTypes = new List<string>(); //What type of data exists in this coolumn?
            List<string> columnDataFormats = new List<string>(); //Any data type formatting for this column?
            List<int> columnWidths = new List<int>(); //Base column widths, to be adjusted based on new page size.
            List<float> percentWidths = new List<float>(); //In the absence of a column width, what percentage of total width
            //should be applied to this column?
            List<DataGridViewAutoSizeColumnMode> _columnWidthCalculation = new List<DataGridViewAutoSizeColumnMode>();

            // Each list here holds eleven entries, one per heading below, and all of them must
            // keep the same length and order.
            columnCount = 11;
            columnsToBePrinted.AddRange(new bool[] { true, true, true, true, true, true, true, true, true, true, true });
            columnHeadings.AddRange(new string[] { reportDataTable.Columns["RunNumber"].Caption,
                reportDataTable.Columns["ActivityAlarmTime"].Caption,
                reportDataTable.Columns["ActivityReason"].Caption,
                reportDataTable.Columns["ActivityAddress"].Caption,
                reportDataTable.Columns["ActivityCity"].Caption,
                reportDataTable.Columns["ActivityState"].Caption,
                reportDataTable.Columns["ActivityZip"].Caption,
                reportDataTable.Columns["Elapsed to Enroute"].Caption,
                reportDataTable.Columns["Elapsed to On Scene"].Caption,
                reportDataTable.Columns["Elapsed to Returning"].Caption,
                reportDataTable.Columns["Elapsed to In Quarters"].Caption});
            columnDataTypes.AddRange(new string[] { "String", "DateTime", "String", "String", "String", "String", "String", "String", "String", "String", "String" });
            // Only the alarm time is typed as a date and printed with date and seconds; the
            // elapsed columns are already text.
            columnDataFormats.AddRange(new string[] { "", "yyyy/MM/dd HH:mm:ss", "", "", "", "", "", "", "", "", "" });
            columnWidths.AddRange(new int[] { 130, 150, 150, 150, 100, 50, 60, 100, 100, 100, 100 });
            _columnWidthCalculation.AddRange(new System.Windows.Forms.DataGridViewAutoSizeColumnMode[] {
                     DataGridViewAutoSizeColumnMode.AllCells,
                     DataGridViewAutoSizeColumnMode.AllCells,
                     DataGridViewAutoSizeColumnMode.AllCells,
                     DataGridViewAutoSizeColumnMode.AllCells,
                     DataGridViewAutoSizeColumnMode.AllCells,
                     DataGridViewAutoSizeColumnMode.AllCells,
                     DataGridViewAutoSizeColumnMode.AllCells,
                     DataGridViewAutoSizeColumnMode.AllCells,
                     DataGridViewAutoSizeColumnMode.AllCells,
                     DataGridViewAutoSizeColumnMode.AllCells,
                     DataGridViewAutoSizeColumnMode.AllCells});

            printGuide = new DataTablePrintGuide(columnCount, columnsToBePrinted, columnHeadings, columnDataTypes, columnDataFormats,
                                                          columnWidths, _columnWidthCalculation, true, percentWidths);
            return true;
        }
        #endregion

        #region Export, Print, and Change Data
        public void ExportToExcel()
        {
            // When the guide cannot be built there are no Excel rows; the user has already seen
            // the message, and nothing is exported.
            if (BuildExcelPrintGuide())
            {
                // This local variable, not the filterInfo property filled by SetFilterInfo, is
                // what the exporter receives.
                string filterInfo = BuildFilterString();
                // DefaultView.ToTable copies the rows, in the view's current order and filter,
                // into a new table, so the export never changes myExcelData.
                DataTable dt = myExcelData.DefaultView.ToTable();

                //Define our parameters.
                string DOCUMENT_NAME = "First-In - Last-Out Times : " + @SiteParameters.GetFDAcronym(fdNum);
                const string DOCUMENT_TITLE = "First-In - Last-Out Times";
                const string HEADER_NAME_HIGHLIGHTING_IF_EMPTY = "";
                const bool ALTERNATE_LINE_COLORING = true;

                //Construct our DataToExcel printing object.
                using (DataToExcel dte = new DataToExcel(dateInfo, filterInfo, Environment.UserName, dt, printGuide,
                    DOCUMENT_NAME, DOCUMENT_TITLE, HEADER_NAME_HIGHLIGHTING_IF_EMPTY, ALTERNATE_LINE_COLORING))
                {
                    // The using block disposes the exporter once Execute returns.
                    dte.Execute();
                }
            }
        }

        public void Print()
        {
            //Build printing information.
            if (BuildPrintGuide())
            {
                //Build filter info:
                string filterInfo = BuildFilterString();

                // Works on a copy, so the raw times, keys, vehicle and dispatch columns dropped
                // below stay in reportDataTable for the Excel table and for later prints.
                DataTable dt = reportDataTable.DefaultView.ToTable();
                //Set report fields needed
                dt.Columns.Remove(dt.Columns["Enroute"]);
                dt.Columns.Remove(dt.Columns["On Scene"]);
                dt.Columns.Remove(dt.Columns["Returning"]);
                dt.Columns.Remove(dt.Columns["In Quarters"]);

                // Remove throws when given a missing column, so the procedure's result must
                // contain idx, MasterCatalog, MasterIdx, Vehicle and DispatchTime.
                dt.Columns.Remove(dt.Columns["idx"]);
                dt.Columns.Remove(dt.Columns["MasterCatalog"]);
                dt.Columns.Remove(dt.Columns["MasterIdx"]);
                dt.Columns.Remove(dt.Columns["Vehicle"]);
                dt.Columns.Remove(dt.Columns["DispatchTime"]);

                //Define our parameters.
                string DOCUMENT_NAME = "First-In / Last-Out Times : " + @SiteParameters.GetFDAcronym(fdNum);
                string DOCUMENT_TITLE = "First-In / Last-Out Times : " + @SiteParameters.GetFDAcronym(fdNum);
                const string HEADER_NAME_HIGHLIGHTING_IF_EMPTY = "";
                const PrintDataTable.PRINTTYPE PRINTOUT_TYPE = PrintDataTable.PRINTTYPE.Print;

                //Construct our PrintDataTable printing object
                using (PrintDataTable ptd = new PrintDataTable(dateInfo, filterInfo, Environment.UserName,
                    dt, printGuide, DOCUMENT_NAME, DOCUMENT_TITLE, PRINTOUT_TYPE, HEADER_NAME_HIGHLIGHTING_IF_EMPTY))
                {
                    // Printing runs inside Execute, and the using block disposes the printer
                    // object afterwards.
                    ptd.Execute();
                }
            }
        }

        /// <summary>
        /// Formats a dispatch time cell as HH:mm:ss. Null or DBNull gives an empty string, and a
        /// DateTime is formatted directly. Anything else is parsed as text in the current culture,
        /// so "14:05" becomes "14:05:00", while text that cannot be parsed throws.
        /// </summary>
        private string GoodTime(object o)
        {
            if (o == null || o.GetType() == typeof(DBNull))
            {
                return "";
            }
            if (o is DateTime)
            {
                return ((DateTime)o).ToString("HH:mm:ss");
            }
            return DateTime.Parse(o.ToString(), CultureInfo.CurrentCulture).ToString("HH:mm:ss");
        }

        private string BuildFilterString()
        {
            // Always returns an empty string, which both Print and ExportToExcel pass on as their
            // filter text.
            return "";
        }
        #endregion

        #region Data Retrieval
        /// <summary>
        /// Calculate the date range from the parameter selection
        /// </summary>
        public void SetDateInfo(DateTime start, DateTime end)
        {
            startDate = start;
            // Adding 23:59:59 stretches the range over the whole end day, so an end at midnight
            // becomes the last second of that day. The "d" format then shows both dates in the
            // current culture's short form, without times.
            endDate = end + new TimeSpan(23, 59, 59);
            dateInfo = startDate.ToString("d") + " to " + endDate.ToString("d");
        }

        /// <summary>
        /// Establish sentence-form versions of the user's filter choices.
        /// </summary>
        public void SetFilterInfo()
        {
            StringBuilder sb = new StringBuilder();
            // The department acronym always comes first; the bool filter name follows only when
            // its box is checked.
            sb.AppendLine(string.Format("Filtered by: {0}", SiteParameters.GetFDAcronym(fdNum)));
            if (boolFilterChecked)
            {
                sb.AppendLine(boolFilterName);
            }

            // Replacing Environment.NewLine leaves bare '\n' breaks, including one after the last
            // line.
            this.filterInfo = sb.ToString().Replace(Environment.NewLine, "\n");
        }

        private void PopulateFilterInfo()
        {
        }

        /// <summary>
        /// Retrieve the required data from the source database.
        /// </summary>
        public void LoadData()
        {
            if (!string.IsNullOrWhiteSpace(selectedFormFilter))
            {
                PopulateFilterInfo();
            }

            // Stays false until the queried server returns a table, and controls when the report
            // table takes its schema from a result.
            Boolean serverConnected = false;
            // The old table is disposed before a new one replaces it, so no caller may keep using
            // a table from an earlier load.
            if (reportDataTable != null)
            {
                reportDataTable.Dispose();
            }

            // Starts with no columns; if the server returns no table it stays that way, gains only
            // the four elapsed columns below and has no rows.
            reportDataTable = new DataTable();
            using (addressInfo = new DataSet())
            {
                //Pick the fd specified.
                int i = -1;
                // Counts positions in SqlDataThread.accessParms and queries only the entry at
                // index fdNum, so at most one server is read per load.
                foreach (ServerAccess sa in SqlDataThread.accessParms)
                {
                    i++;
                    if (i == fdNum)
                    {
                        using (SqlDataThread sdt = new SqlDataThread(sa))
                        {
                            addressInfo.Clear();
                            // The procedure gets the index as text and the two bounds of the date
                            // range; its first table is read back below.
                            sdt.FillDataAdapterFromStoredProcWithArguments("GetFirstInLastOutVehicleDetails", addressInfo, "Addresses",
                                                                           i.ToString(), startDate, endDate);
                            if (addressInfo.Tables.Count > 0)
                            {
                                if (!serverConnected)
                                {
                                    //The datatable will be cloned from the first
                                    //good server it connects to. All server data
                                    //will be based on the columns of the first
                                    //server selected.
                                    reportDataTable = addressInfo.Tables[0].Clone();
                                    serverConnected = true;
                                }
                                // Every vehicle row is merged by run number, so several vehicles
                                // on one run end up as a single report row.
                                foreach (DataRow dr in addressInfo.Tables[0].Rows)
                                {
                                    ProcessDataIntoReportDataTable(dr);
                                }
                            }
                        }
                    }
                }
            }

            // Added after the merge, so they are not part of the cloned schema; they hold the
            // elapsed texts computed below, which replace the raw times in the printout.
            reportDataTable.Columns.Add("Elapsed to Enroute", typeof(string));
            reportDataTable.Columns.Add("Elapsed to On Scene", typeof(string));
            reportDataTable.Columns.Add("Elapsed to Returning", typeof(string));
            reportDataTable.Columns.Add("Elapsed to In Quarters", typeof(string));
            if (reportDataTable != null && reportDataTable.Rows.Count > 0)
            {
                reportDataTable.Columns["RunNumber"].Caption = "Run Number";
                reportDataTable.Columns["ActivityAlarmTime"].Caption = "Incident Time";
                reportDataTable.Columns["ActivityReason"].Caption = "Nature of Call";
                reportDataTable.Columns["ActivityAddress"].Caption = "Address";
                reportDataTable.Columns["ActivityCity"].Caption = "City";
                reportDataTable.Columns["ActivityState"].Caption = "State";
                reportDataTable.Columns["ActivityZip"].Caption = "Zip";
                // The captions carry '\n' so the column headings print on two lines.
                reportDataTable.Columns["Enroute"].Caption = "Elapsed to\nEnroute";
                reportDataTable.Columns["On Scene"].Caption = "Elapsed to\nOn Scene";
                reportDataTable.Columns["Returning"].Caption = "Elapsed to\nReturning";
                reportDataTable.Columns["In Quarters"].Caption = "Elapsed to\nIn Quarters";
                reportDataTable.Columns["Elapsed to Enroute"].Caption = "Elapsed to\nEnroute";
                reportDataTable.Columns["Elapsed to On Scene"].Caption = "Elapsed to\nOn Scene";
                reportDataTable.Columns["Elapsed to Returning"].Caption = "Elapsed to\nReturning";
                reportDataTable.Columns["Elapsed to In Quarters"].Caption = "Elapsed to\nIn Quarters";
                foreach (DataRow dr in reportDataTable.Rows)
                {
                    // The alarm time is parsed from its text form in the current culture, which
                    // works whether the column holds a DateTime or a string.
                    DateTime ActivityAlarmTime = DateTime.Parse(dr["ActivityAlarmTime"].ToString());
                    // These cells hold DateTime values written by ProcessDataIntoReportDataTable,
                    // where MaxValue and MinValue mark a missing time; both markers give an empty
                    // elapsed text.
                    DateTime EnrouteTime = (DateTime)dr["Enroute"];
                    if (EnrouteTime == DateTime.MaxValue)
                    {
                        EnrouteTime = DateTime.MinValue;
                    }

                    // Example: an alarm at 14:00:00 and enroute at 14:03:25 give "00:03:25". The
                    // hh part shows only the hours within a day, so a 25-hour span prints as
                    // "01:00:00", and a span before the alarm prints without its minus sign.
                    dr["Elapsed to Enroute"] = (EnrouteTime == DateTime.MinValue) ? "" : (EnrouteTime - ActivityAlarmTime).ToString(@"hh\:mm\:ss");
                    // The same variable is reused for each later status time in turn.
                    EnrouteTime = (DateTime)dr["On Scene"];
                    if (EnrouteTime == DateTime.MaxValue)
                    {
                        EnrouteTime = DateTime.MinValue;
                    }

                    dr["Elapsed to On Scene"] = (EnrouteTime == DateTime.MinValue) ? "" : (EnrouteTime - ActivityAlarmTime).ToString(@"hh\:mm\:ss");
                    EnrouteTime = (DateTime)dr["Returning"];
                    if (EnrouteTime == DateTime.MaxValue)
                    {
                        EnrouteTime = DateTime.MinValue;
                    }

                    dr["Elapsed to Returning"] = (EnrouteTime == DateTime.MinValue) ? "" : (EnrouteTime - ActivityAlarmTime).ToString(@"hh\:mm\:ss");
                    EnrouteTime = (DateTime)dr["In Quarters"];
                    if (EnrouteTime == DateTime.MaxValue)
                    {
                        EnrouteTime = DateTime.MinValue;
                    }

                    dr["Elapsed to In Quarters"] = (EnrouteTime == DateTime.MinValue) ? "" : (EnrouteTime - ActivityAlarmTime).ToString(@"hh\:mm\:ss");
                }
            }
            // With no rows, an Excel table left by an earlier load is disposed, so
            // BuildExcelPrintGuide reports that there is nothing to print.
            if (reportDataTable != null && reportDataTable.Rows.Count > 0)
            {
                ProcessAgainstRules(reportDataTable);
                CreateExcelTableFromData();
            }
            else if (myExcelData != null)
            {
                myExcelData.Dispose();
                myExcelData = null;
            }
        }

        /// <summary>
        /// Merges two candidate times, counting any value that TestDateTimeData turns into its
        /// MinValue default as missing. If both are missing, it returns MaxValue for an
        /// earliest-wanted time and MinValue for a latest-wanted one. If one is missing, the other
        /// wins; otherwise the earlier wins, or the later when wantMaxDate is true. The markers
        /// stored by ProcessDataIntoReportDataTable fit this: a stored MaxValue loses any earliest
        /// comparison, and a stored MinValue counts as missing. Example: 14:03 and 14:01 give
        /// 14:01; with wantMaxDate, 15:10 and 15:40 give 15:40.
        /// </summary>
        private DateTime GetBestAnswer(object o1, object o2, bool wantMaxDate = false)
        {
            DateTime answer1 = TestObjects.TestDateTimeData(o1, DateTime.MinValue);
            DateTime answer2 = TestObjects.TestDateTimeData(o2, DateTime.MinValue);
            if (answer1 == DateTime.MinValue && answer2 == DateTime.MinValue)
            {
                if (wantMaxDate)
                {
                    return DateTime.MinValue;
                }
                else
                {
                    return DateTime.MaxValue;
                }
            }
            if (answer1 == DateTime.MinValue)
            {
                return answer2;
            }
            if (answer2 == DateTime.MinValue)
            {
                return answer1;
            }
            if (wantMaxDate)
            {
                return answer1 > answer2 ? answer1 : answer2;
            }
            return answer1 < answer2 ? answer1 : answer2;
        }

        private void ProcessDataIntoReportDataTable(DataRow drIncoming)
        {
            // Run numbers are compared as text, by a linear scan of the rows merged so far.
            string runNumber = drIncoming["RunNumber"].ToString();
            bool found = false;
            foreach (DataRow dr in reportDataTable.Rows)
            {
                if (dr["RunNumber"].ToString() == runNumber)
                {
                    found = true;
                    //Exists, need to check Enroute, On Scene, Returning, In Quarters data
                    dr["Enroute"] = GetBestAnswer(drIncoming["Enroute"], dr["Enroute"]);
                    dr["On Scene"] = GetBestAnswer(drIncoming["On Scene"], dr["On Scene"]);
                    dr["Returning"] = GetBestAnswer(drIncoming["Returning"], dr["Returning"], true);
                    dr["In Quarters"] = GetBestAnswer(drIncoming["In Quarters"], dr["In Quarters"], true);
                    break;
                }
            }
            if (!found)
            {
                //Doesn't exists, add new row
                drIncoming["Enroute"] = TestObjects.TestDateTimeData(drIncoming["Enroute"], DateTime.MaxValue);
                drIncoming["On Scene"] = TestObjects.TestDateTimeData(drIncoming["On Scene"], DateTime.MaxValue);
                drIncoming["Returning"] = TestObjects.TestDateTimeData(drIncoming["Returning"], DateTime.MinValue);
                drIncoming["In Quarters"] = TestObjects.TestDateTimeData(drIncoming["In Quarters"], DateTime.MinValue);
                // ImportRow copies the row, with these values, into reportDataTable, whose schema
                // was cloned from the same result set.
                reportDataTable.ImportRow(drIncoming);
            }
        }

        private void CreateExcelTableFromData()
        {
            // Any earlier table is disposed before a new one is built.
            if (myExcelData != null)
            {
                myExcelData.Dispose();
                myExcelData = null;
            }

            // Columns added by name only are string columns, and they are added in the order
            // BuildExcelPrintGuide's lists expect.
            myExcelData = new DataTable();
            myExcelData.Columns.Add("Run Number");
            myExcelData.Columns.Add("Date");
            myExcelData.Columns.Add("Alarm Time");
            myExcelData.Columns.Add("Dispatch Time");
            myExcelData.Columns.Add("Nature of Call");
            myExcelData.Columns.Add("Address");
            myExcelData.Columns.Add("City");
            myExcelData.Columns.Add("State");
            myExcelData.Columns.Add("Zip");
            myExcelData.Columns.Add("Enroute");
            myExcelData.Columns.Add("On Scene");
            myExcelData.Columns.Add("Returning");
            myExcelData.Columns.Add("In Quarters");

            foreach (DataRow dr in reportDataTable.Rows)
            {
                DataRow d = myExcelData.NewRow();
                // One parse of the alarm time feeds both the yyyy/MM/dd date and the HH:mm:ss
                // time.
                DateTime alarmTime = DateTime.Parse(dr["ActivityAlarmTime"].ToString());

                d["Run Number"] = dr["RunNumber"];
                d["Date"] = alarmTime.ToString(@"yyyy/MM/dd");
                d["Alarm Time"] = alarmTime.ToString(@"HH:mm:ss");
                d["Dispatch Time"] = GoodTime(dr["DispatchTime"]);
                d["Nature of Call"] = dr["ActivityReason"];
                d["Address"] = dr["ActivityAddress"];
                d["City"] = dr["ActivityCity"];
                d["State"] = dr["ActivityState"];
                d["Zip"] = dr["ActivityZip"];
                // The four time columns take the elapsed texts, which are durations since the
                // alarm, not the raw clock times.
                d["Enroute"] = dr["Elapsed to Enroute"];
                d["On Scene"] = dr["Elapsed to On Scene"];
                d["Returning"] = dr["Elapsed to Returning"];
                d["In Quarters"] = dr["Elapsed to In Quarters"];
                myExcelData.Rows.Add(d);
            }
        }


        private void ProcessAgainstRules(DataTable data)
        {
            if (data == null || data.Rows.Count == 0)
                return;

            for (int i = data.Rows.Count - 1; i >= 0; i--)
            {
                DataRow dr = data.Rows[i];
            }
        }
        #endregion
        #region Filter Screen Builder
        public void EditFilters()
        {
        }
        #endregion

        #endregion
        /// <summary>
        /// Gives the friendly name, ': ' and selectedFormFilter, plus ', ' and the bool filter name
        /// when that box is checked; with no form filter the text ends in ': '.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(friendlyFormName);
            sb.Append(String.Format(": {0}", selectedFormFilter));
            if (boolFilterChecked)
                sb.Append(String.Format(", {0}", boolFilterName));
            return sb.ToString();
        }
    }
}
