/*
 * Builds a report of calls with trauma data. It queries every server in SqlDataThread.accessParms
 * for calls in a date range and merges the rows. It then fills in master-call details and fetches
 * each call's patient rows, and finally drops rows using a review flag and patient-acceptance
 * like/not-like lists. SetDateInfo and any filter choices must come before LoadData, which fills
 * reportDataTable and rebuilds myExcelData. Print and ExportToExcel read those two tables, with a
 * nine-column layout taken from reportDataTable captions and an eighteen-column layout matching
 * the split-out Excel table.
 */
using WELRITRO.BL.Data.SqlData;
using WELRITRO.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace WELRITRO.BL.Data.Reports
{
    /// <summary>
    /// Report generator that owns two DataTables, the patient rows and their Excel-shaped copy, and
    /// releases them through IDisposable.
    /// </summary>
    public class CallsHavingTraumaData : IReportGenerator, IDisposable
    {
        #region INTERFACE
        public DataTablePrintGuide printGuide { get; private set; }
        public DataTable reportDataTable { get; private set; }
        public DateTime startDate { get; private set; }
        public DateTime endDate { get; private set; }
        public string dateInfo { get; private set; }
        public string filterInfo { get; private set; }
        /// <summary>
        /// The loops in LoadData use a local of the same name, so running a report never changes
        /// this property.
        /// </summary>
        public int fdNum { get; set; }
        public bool allowsDateRange { get; private set; }
        public string friendlyFormName { get; private set; }
        public bool allowsChooseDept { get; private set; }
        public bool allowsFormFilters { get; private set; }
        public string formFilterName { get; private set; }
        /// <summary>
        /// Name of a saved search filter; when it is not blank, LoadData loads its like/not-like
        /// lists before querying.
        /// </summary>
        public string selectedFormFilter { get; set; }
        public bool hasBoolFilter { get; private set; }
        public string boolFilterName { get; private set; }
        /// <summary>
        /// When true, ProcessAgainstRules keeps only rows whose needsReview column is true, and the
        /// filter text and ToString both name this filter.
        /// </summary>
        public bool boolFilterChecked { get; set; }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nulls each table after disposing it, so calling Dispose a second time does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                if (reportDataTable != null) {
                    reportDataTable.Dispose();
                    reportDataTable = null;
                }
                if (myExcelData != null) {
                    myExcelData.Dispose();
                    myExcelData = null;
                }
            }
        }

        #endregion

        #region Private or Protected Constants, Data Types, Structures or Variables
        Font displayFont;
        /// <summary>
        /// Single group title handed to SearchFilterDialog; only the first like/not-like pair of
        /// that dialog is read back.
        /// </summary>
        List<string> filterTitles = new List<string> { "Patient Acceptance" };
        /// <summary>
        /// Reused DataSet that receives each server's call rows in turn; LoadData disposes it in
        /// its finally block.
        /// </summary>
        DataSet addressInfo;
        /// <summary>
        /// Eighteen-column table rebuilt from reportDataTable by CreateExcelTableFromData and
        /// cleared when a load finds no rows.
        /// </summary>
        DataTable myExcelData;
        /// <summary>
        /// Acceptance patterns a row must match to be kept; they are replaced by a saved filter or
        /// by EditFilters.
        /// </summary>
        public List<string> likePatientAcceptance;
        public List<string> notLikePatientAcceptance;
        /// <summary>
        /// Passed as the last argument to every stored procedure call in LoadData.
        /// </summary>
        private bool showArchives;
        #endregion


        #region Methods
        /// <summary>
        /// Sets the fixed report options: a date range, no department choice, saved form filters
        /// under the name CallsWithTraumaData, and one bool filter. Both lists start empty.
        /// </summary>
        public CallsHavingTraumaData(bool showArchives = false) {
            allowsDateRange = true;
            allowsChooseDept = false;
            allowsFormFilters = true;
            hasBoolFilter = true;
            boolFilterName = "Search Calls Requiring Review";
            friendlyFormName = "Calls With TRAUMA Data";
            formFilterName = "CallsWithTraumaData";
            this.showArchives = showArchives;

            likePatientAcceptance = new List<string>();
            notLikePatientAcceptance = new List<string>();
        }

        /// <summary>
        /// Only this constructor sets displayFont, which EditFilters passes to the filter dialog.
        /// </summary>
        public CallsHavingTraumaData(Font displayFont, bool showArchives)
            : this(showArchives) {
            this.displayFont = displayFont;
        }

        /// <summary>
        /// Describes the Excel layout. Every list holds eighteen entries in the same order as the
        /// columns CreateExcelTableFromData adds, so adding or moving a column means editing each
        /// list here too. Returns false after showing a message when no Excel table exists or it is
        /// empty.
        /// </summary>
        public bool BuildExcelPrintGuide() {
            if (myExcelData == null || myExcelData.Rows.Count == 0) {
                TopMostMessageBox.Show("There are no rows of data to be printed." + Environment.NewLine +
                                       "Please modify your search such that it finds information.");
                return false;
            }

            int widthDefault;
            List<bool> allowPrintChecked = new List<bool>();
            List<string> headerText = new List<string>();
            List<string> dataType = new List<string>();
            List<string> totalFormat = new List<string>();
            List<int> widths = new List<int>();
            List<float> excelWidths = new List<float>();
            List<DataGridViewAutoSizeColumnMode> autoSize = new List<DataGridViewAutoSizeColumnMode>();

            widthDefault = 18;
            // The pixel widths list is left empty for Excel; sizes come from excelWidths and
            // autoSize.
            allowPrintChecked.AddRange(new bool[] { true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true });
            headerText.AddRange(new string[] { "Run Number", "Review", "Date", "Time", "Receiving Facility", "Receiving Physician", "Acceptance", "Pt. Last Name", "Pt. First Name", "Pt. Type", "Pt. Sub-type", "Diagnosis", "Referring Facility", "Facility Number", "Referring Physician", "Transport", "Transport Team", "Issues" });
            dataType.AddRange(new string[] { "String", "YesBlank", "String", "String", "String", "String", "String", "String", "String", "String", "String", "String", "String", "String", "String", "String", "String", "String" });
            totalFormat.AddRange(new string[] { "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" });
            excelWidths.AddRange(new float[] { 15, 10, 10, 10, 35f, 35f, 15f, 35f, 35f, 15f, 20f, 35f, 35f, 20f, 35f, 10f, 35f, 35f});
            autoSize.AddRange(new DataGridViewAutoSizeColumnMode[] {  DataGridViewAutoSizeColumnMode.AllCells,
                                                                        DataGridViewAutoSizeColumnMode.AllCells,
                                                                        DataGridViewAutoSizeColumnMode.AllCells,
                                                                        DataGridViewAutoSizeColumnMode.Fill,
                                                                        DataGridViewAutoSizeColumnMode.Fill,
                                                                        DataGridViewAutoSizeColumnMode.AllCells,
                                                                        DataGridViewAutoSizeColumnMode.AllCells,
                                                                        DataGridViewAutoSizeColumnMode.AllCells,
                                                                        DataGridViewAutoSizeColumnMode.AllCells,
                                                                        DataGridViewAutoSizeColumnMode.AllCells,
                                                                        DataGridViewAutoSizeColumnMode.AllCells,
                                                                        DataGridViewAutoSizeColumnMode.AllCells,
                                                                        DataGridViewAutoSizeColumnMode.Fill,
                                                                        DataGridViewAutoSizeColumnMode.Fill,
                                                                        DataGridViewAutoSizeColumnMode.AllCells,
                                                                        DataGridViewAutoSizeColumnMode.AllCells,
                                                                        DataGridViewAutoSizeColumnMode.AllCells,
                                                                        DataGridViewAutoSizeColumnMode.AllCells});
            // The constructed guide replaces any earlier one in printGuide, which ExportToExcel
            // passes on next.
            printGuide = new DataTablePrintGuide(widthDefault, allowPrintChecked, headerText, dataType, totalFormat, widths, autoSize, true, excelWidths);

            return true;
        }

        /// <summary>
        /// Builds the nine-column print layout from the first nine columns of reportDataTable, so
        /// it depends on the column order the patient stored procedure returns. It must follow
        /// LoadData, because it reads reportDataTable directly.
        /// </summary>
        public bool BuildPrintGuide() {
            if (reportDataTable.Rows.Count == 0) {
                TopMostMessageBox.Show("There are no rows of data to be printed." + Environment.NewLine +
                                       "Please modify your search such that it finds information.");
                return false;
            }

            int widthDefault;
            List<bool> allowPrintChecked = new List<bool>();
            List<string> headerText = new List<string>();
            List<string> dataType = new List<string>();
            List<string> totalFormat = new List<string>();
            List<int> widths = new List<int>();
            List<float> excelWidths = new List<float>();
            List<DataGridViewAutoSizeColumnMode> autoSize = new List<DataGridViewAutoSizeColumnMode>();

            widthDefault = 9;
            allowPrintChecked.AddRange(new bool[] { true, true, true, true, true, true, true, true, true });
            // Headers come from the captions LoadData sets, not from column names.
            headerText.AddRange(new string[] {reportDataTable.Columns[0].Caption, reportDataTable.Columns[1].Caption,
                                      reportDataTable.Columns[2].Caption, reportDataTable.Columns[3].Caption,
                                      reportDataTable.Columns[4].Caption, reportDataTable.Columns[5].Caption,
                                      reportDataTable.Columns[6].Caption, reportDataTable.Columns[7].Caption,
                                      reportDataTable.Columns[8].Caption });
            dataType.AddRange(new string[] { "String", "YesBlank", "String", "String", "String", "String", "String", "String", "String" });
            totalFormat.AddRange(new string[] { "", "", "", "", "", "", "", "", "" });
            // Widths are matched by position, so the nine entries here must stay aligned with the
            // nine captions above.
            widths.AddRange(new int[] { 240, 240, 250, 300, 300, 260, 260, 250, 300 });
            excelWidths.AddRange(new float[] { 14f, 7f, 20f, 20f, 20f, 13f, 24f, 18f, 15f});
            autoSize.AddRange(new DataGridViewAutoSizeColumnMode[] { DataGridViewAutoSizeColumnMode.AllCells,
                                                                        DataGridViewAutoSizeColumnMode.AllCells,
                                                                        DataGridViewAutoSizeColumnMode.AllCells,
                                                                        DataGridViewAutoSizeColumnMode.Fill,
                                                                        DataGridViewAutoSizeColumnMode.Fill,
                                                                        DataGridViewAutoSizeColumnMode.AllCells,
                                                                        DataGridViewAutoSizeColumnMode.AllCells,
                                                                        DataGridViewAutoSizeColumnMode.AllCells,
                                                                        DataGridViewAutoSizeColumnMode.AllCells});
            printGuide = new DataTablePrintGuide(widthDefault, allowPrintChecked, headerText, dataType, totalFormat, widths, autoSize, true, excelWidths);

            return true;
        }

        /// <summary>
        /// Builds the filter description shown on printouts and exports.
        /// </summary>
        private string BuildFilterString() {
            var fullInfo = new StringBuilder();

            fullInfo.AppendLine("Filtered by:");
            if (boolFilterChecked) {
                fullInfo.AppendLine(boolFilterName);
            }

            // With one like pattern "Accepted" and one not-like pattern "Declined", the result
            // gains the line "Patient Acceptance: LIKE Accepted  NOT LIKE Declined  ".
            if (likePatientAcceptance.Count + notLikePatientAcceptance.Count > 0) {
                fullInfo.Append("Patient Acceptance: ");
                foreach (string matchTitle in likePatientAcceptance) {
                    fullInfo.Append(String.Format("LIKE {0}  ", matchTitle));
                }

                foreach (string matchTitle in notLikePatientAcceptance) {
                    fullInfo.Append(String.Format("NOT LIKE {0}  ", matchTitle));
                }
                fullInfo.AppendLine();
            }

            // Platform newlines become "\n", the same form LoadData gives the diagnosis and issues
            // text.
            return fullInfo.ToString().Replace(Environment.NewLine, "\n");
        }

        /// <summary>
        /// Rebuilds the Excel guide each time, so it stays in step with the current myExcelData;
        /// nothing is exported when there are no rows.
        /// </summary>
        public void ExportToExcel() {
            if (BuildExcelPrintGuide()) {
                string myFilterInfo = BuildFilterString();
                // ToTable passes a copy of the table, ordered as its default view, and the using
                // block disposes the exporter once Execute returns.
                using (DataToExcel dxcl = new DataToExcel(dateInfo, myFilterInfo, Environment.UserName, myExcelData.DefaultView.ToTable(),
                    printGuide, "TRAUMA Calls", "TRAUMA Calls", "", true))
                {
                    dxcl.Execute();
                }
            }
        }

        /// <summary>
        /// Prints reportDataTable in the order of its default view, which LoadData sorts by
        /// ActivityAlarmTime.
        /// </summary>
        public void Print() {
            if (BuildPrintGuide()) {
                string myFilterInfo = BuildFilterString();
                using (PrintDataTable prntDoc = new PrintDataTable(dateInfo, myFilterInfo, Environment.UserName,
                                                        reportDataTable.DefaultView.ToTable(), printGuide, 
                                                        "TRAUMA Calls", "TRAUMA Calls", PrintDataTable.PRINTTYPE.Print,
                                                        ""))
                {
                    prntDoc.Execute();
                }
            }
        }

        /// <summary>
        /// Widens the end date to include the whole final day, then stores both dates in short-date
        /// form for report headers.
        /// </summary>
        public void SetDateInfo(DateTime start, DateTime end) {
            startDate = start;
            // For an end date at midnight, adding 23:59:59 gives the last second of that day, so
            // calls later that day still fall in the range.
            endDate = end + new TimeSpan(23, 59, 59);
            dateInfo = startDate.ToString("d") + " to " + endDate.ToString("d");
        }

        /// <summary>
        /// Fills the two acceptance lists from the saved filter whose Name equals
        /// selectedFormFilter.
        /// </summary>
        private void PopulateFilterInfo() {
            // Saved filters are read only from the first server in accessParms.
            using (SqlDataThread sqlDataThread = new SqlDataThread(SqlDataThread.accessParms[0])) {
                DataSet filterInfoList = sqlDataThread.GetSearchFilters(formFilterName);
                if (filterInfoList != null && filterInfoList.Tables.Count > 0) {
                    // If several saved rows share the name, the last one wins; if none match, the
                    // lists keep their earlier values.
                    foreach (DataRow drow in filterInfoList.Tables[0].AsEnumerable().Where(dr => dr.Field<string>("Name") == selectedFormFilter)) {
                        likePatientAcceptance = DataFilterUtility.StringToList(drow.Field<string>("G1Like"));
                        notLikePatientAcceptance = DataFilterUtility.StringToList(drow.Field<string>("G1NotLike"));
                    }
                }
            }
        }

        /// <summary>
        /// Runs three passes. It gathers call rows from every server and fills in master details
        /// for rows tied to a master call. It then fetches patient rows for each call in alarm-time
        /// order. Finally it sets captions, applies the filters and rebuilds the Excel table.
        /// </summary>
        public void LoadData() {
            // A blank filter name leaves the lists as they are, such as after EditFilters.
            if (!String.IsNullOrWhiteSpace(selectedFormFilter)) {
                PopulateFilterInfo();
            }

            // Tracks whether the merged table has its columns yet; it is reset before the patient
            // pass.
            bool hasSchema = false;
            DataTable combinedTableAddr = new DataTable();
            addressInfo = new DataSet();

            try {
                // Starts at -1 and is raised before each query, so the first server gets 0,
                // matching its index in accessParms, and each later server gets the next index.
                int fdNum = -1;
                foreach (ServerAccess serverDepots in SqlDataThread.accessParms) {
                    ++fdNum;
                    using (SqlDataThread sqlMaster = new SqlDataThread(serverDepots)) {
                        // Empties the reused DataSet so one server's rows are not imported twice.
                        addressInfo.Clear();
                        // Each server receives its own index as text, plus the date range and the
                        // archive flag.
                        sqlMaster.FillDataAdapterFromStoredProcWithArguments("GetTraumaCallInfo", addressInfo, "Addresses",
                            new object[] { fdNum.ToString(), startDate, endDate, showArchives });

                        if (addressInfo.Tables.Count > 0) {
                            if (!hasSchema) {
                                //data tables from multiple separate servers may not match, so using table.Clone to build 
                                //a general table first.
                                combinedTableAddr = addressInfo.Tables[0].Clone();
                                hasSchema = true;
                            }

                            // ImportRow copies rows from the per-server table into the merged one,
                            // which outlives the DataSet that is cleared on the next pass.
                            foreach (DataRow dRow in addressInfo.Tables[0].Rows) {
                                combinedTableAddr.ImportRow(dRow);
                            }
                        }
                    }
                }

                // Resetting the flag lets the patient pass clone its own schema from the first
                // patient result.
                hasSchema = false;
                if (combinedTableAddr != null) {

                    foreach (DataRow drow in combinedTableAddr.Rows) {
                        // Rows with a MasterCatalog value are tied to a master call, and its
                        // details are fetched from the server that value names.
                        if (!(drow["MasterCatalog"] is DBNull)) {
                            // MasterCatalog is read as a server index, so "1" selects
                            // accessParms[1].
                            fdNum = int.Parse(drow["MasterCatalog"].ToString());
                            using (SqlDataThread sqlAddt = new SqlDataThread(SqlDataThread.accessParms[fdNum])) {
                                // this is so we can get dispatch times that occur BEFORE calls in the range
                                // otherwise they couldn't float to the top like they are supposed to

                                DataSet addtTables = new DataSet();
                                sqlAddt.FillDataAdapterFromStoredProcWithArguments(
                                    "GetTraumaCallMasterInfo", addtTables, "Addresses",
                                    new object[] { drow["MasterIdx"], showArchives });

                                // Values are overwritten only when exactly one table with at least
                                // one row comes back; otherwise the row keeps its own values.
                                if ((addtTables.Tables.Count == 1) && (addtTables.Tables[0].Rows.Count > 0)) {
                                    drow["RunNumber"] = addtTables.Tables[0].Rows[0]["RunNumber"];
                                    drow["ActivityAddress"] = addtTables.Tables[0].Rows[0]["ActivityAddress"];
                                    // From here on the row is treated as the master call: its
                                    // patients are fetched below by MasterIdx and from the
                                    // master's server.
                                    drow["ActivityIdx"] = drow["MasterIdx"];
                                    drow["fdNum"] = fdNum.ToString();
                                    drow["DispatchLocation"] = addtTables.Tables[0].Rows[0]["DispatchLocation"];
                                    drow["DispatchTime"] = addtTables.Tables[0].Rows[0]["DispatchTime"];
                                }
                                addtTables.Dispose();
                                addtTables = null;
                            }
                        }
                    }
                }

                // Sorting by alarm time, then run number, fixes the order in which patient rows
                // are fetched and therefore the order they are imported in.
                combinedTableAddr.DefaultView.Sort = "ActivityAlarmTime asc, RunNumber asc";

                // Releases the table from an earlier load before it is replaced.
                if (reportDataTable != null) {
                    reportDataTable.Dispose();
                }

                // If no server returns a patient table, this empty table without columns is what
                // remains, and the no-rows branch below runs.
                reportDataTable = new DataTable();
                // ToTable yields the rows in the sorted view order rather than insertion order.
                foreach (DataRow drow in combinedTableAddr.DefaultView.ToTable().Rows)
                {
                    fdNum = int.Parse(drow["fdNum"].ToString());
                    using (SqlDataThread sqlAddt = new SqlDataThread(SqlDataThread.accessParms[fdNum])) {
                        DataSet addrTables = new DataSet();
                        // Patients are looked up by activity index and run number on the server
                        // recorded in the row's fdNum column.
                        sqlAddt.FillDataAdapterFromStoredProcWithArguments("GetTraumaCallPatients", addrTables, "Patients",
                            new object[] { drow["ActivityIdx"], drow["RunNumber"], fdNum.ToString(), showArchives });


                        if (addrTables.Tables.Count > 0) {
                            if (!hasSchema) {
                                //data tables from multiple separate servers may not match, so using table.Clone to build 
                                //a general table first.
                                reportDataTable = addrTables.Tables[0].Clone();
                                hasSchema = true;
                            }

                            foreach (DataRow dRow in addrTables.Tables[0].Rows) {
                                // Trimming and turning CRLF into "\n" keeps line breaks in one
                                // form for printing and export.
                                dRow["diagnosis"] = dRow["diagnosis"].ToString().Trim().Replace("\r\n", "\n");
                                dRow["issues"] = dRow["issues"].ToString().Trim().Replace("\r\n", "\n");
                                reportDataTable.ImportRow(dRow);
                            }
                        }
                    }
                }
            }
            finally {
                // Runs even when a query throws, so the DataSet is released on every path.
                if (addressInfo != null) {
                    addressInfo.Dispose();
                }
            }

            // Captions and filters apply only when patient rows exist; otherwise the stale Excel
            // table is dropped, and the export guide then reports that there is nothing to export.
            if (reportDataTable != null && reportDataTable.Rows.Count > 0) {
                reportDataTable.DefaultView.Sort = "ActivityAlarmTime";
                // These captions become the print headers read by BuildPrintGuide.
                reportDataTable.Columns["RunNumber"].Caption = "Run Number";
                reportDataTable.Columns["timeAddr"].Caption = "Time / Recv'd By";
                reportDataTable.Columns["needsReview"].Caption = "Review";
                reportDataTable.Columns["issues"].Caption = "Issues Logged with Incident";
                reportDataTable.Columns["diagnosis"].Caption = "Diagnosis";
                reportDataTable.Columns["Acceptance"].Caption = "Acceptance";
                reportDataTable.Columns["Name"].Caption = "Patient";
                reportDataTable.Columns["referred"].Caption = "Referred By";
                reportDataTable.Columns["transport"].Caption = "Transport";
                // Filtering runs before the Excel table is built, so both outputs hold the same
                // rows.
                ProcessAgainstRules(reportDataTable);
                CreateExcelTableFromData();
            }
            else if (myExcelData != null) {
                myExcelData.Dispose();
                myExcelData = null;
            }
        }

        /// <summary>
        /// Rebuilds myExcelData by splitting the multi-line cells of reportDataTable into separate
        /// columns. It expects needsReview to hold bool values and timeAddr to start with a
        /// parseable date and time.
        /// </summary>
        private void CreateExcelTableFromData() {
            if (myExcelData != null) {
                myExcelData.Dispose();
                myExcelData = null;
            }

            // Column names here must match the header list in BuildExcelPrintGuide entry by entry.
            myExcelData = new DataTable();
            myExcelData.Columns.Add("Run Number", typeof(string));
            myExcelData.Columns.Add("Review", typeof(bool));
            myExcelData.Columns.Add("Date", typeof(string));
            myExcelData.Columns.Add("Time", typeof(string));
            myExcelData.Columns.Add("Receiving Facility", typeof(string));
            myExcelData.Columns.Add("Receiving Physician", typeof(string));
            myExcelData.Columns.Add("Acceptance", typeof(string));
            myExcelData.Columns.Add("Pt. Last Name", typeof(string));
            myExcelData.Columns.Add("Pt. First Name", typeof(string));
            myExcelData.Columns.Add("Pt. Type", typeof(string));
            myExcelData.Columns.Add("Pt. Sub-type", typeof(string));
            myExcelData.Columns.Add("Diagnosis", typeof(string));
            myExcelData.Columns.Add("Referring Facility", typeof(string));
            myExcelData.Columns.Add("Facility Number", typeof(string));
            myExcelData.Columns.Add("Referring Physician", typeof(string));
            myExcelData.Columns.Add("Transport", typeof(string));
            myExcelData.Columns.Add("Transport Team", typeof(string));
            myExcelData.Columns.Add("Issues", typeof(string));

            foreach (DataRow dr in reportDataTable.Rows) {
                DataRow excelRow = myExcelData.NewRow();
                excelRow["Run Number"] = dr["RunNumber"];
                excelRow["Review"] = dr["needsReview"];
                // timeAddr holds parts split by '\r': the call time, then the receiving facility,
                // then the receiving physician.
                string[] sTemp = dr["timeAddr"].ToString().Split('\r');
                var callTime = DateTime.Parse(sTemp[0]);
                excelRow["Date"] = callTime.ToString("yyyy/MM/dd");
                // The site parameter defaults to "False", and bool.Parse takes only "true" or
                // "false" in any case; any other stored text throws FormatException.
                if (!bool.Parse(SiteParameters.GetSiteParameterValue(0, "ShowDispatchTime", "False")[0]))
                {
                    excelRow["Time"] = callTime.ToString("HH:mm:ss");
                }
                else
                {
                    // With dispatch times shown, a call alarmed at 14:05:00 and dispatched at
                    // 14:07:30 gets "A:14:05:00\nD:14:07:30".
                    excelRow["Time"] = "A:" + callTime.ToString("HH:mm:ss") + "\nD:" + DateTime.Parse(dr["DispatchTime"].ToString()).ToString("HH:mm:ss");
                }

                // Missing trailing parts leave the cell empty instead of raising an index error.
                if (sTemp.Length > 1) {
                    excelRow["Receiving Facility"] = sTemp[1];
                }
                if (sTemp.Length > 2) {
                    excelRow["Receiving Physician"] = sTemp[2];
                }
                excelRow["Facility Number"] = dr["facNum"].ToString();
                excelRow["Acceptance"] = dr["Acceptance"];
                sTemp = dr["Name"].ToString().Split('\r');

                // The first line of Name is "Last,First"; "Smith,John" gives last name "Smith" and
                // first name "John", while a name with no comma gets an empty first name.
                string[] sTemp2 = sTemp[0].Split(',');
                excelRow["Pt. Last Name"] = sTemp2[0];
                if (sTemp2.Length > 1) {
                    excelRow["Pt. First Name"] = sTemp2[1];
                }
                else {
                    excelRow["Pt. First Name"] = "";
                }
                // Temp fix because nothing seems to be replacing the , properly
                if (sTemp[0].Trim() == ",") {
                    excelRow["Pt. Last Name"] = "";
                }
                if (sTemp.Length > 1) {
                    // With the initials setting on, which is the default, only the first letter of
                    // the patient type is kept, so "Adult" becomes "A"; with it off, the full type
                    // is copied.
                    if (bool.Parse(SiteParameters.GetSiteParameterValue(0, "UseREACTPatientInitials", "true")[0])) {
                        // Only take initials for particular tenants.
                        if (sTemp[1].Length > 0) {
                            excelRow["Pt. Type"] = sTemp[1].Substring(0, 1);
                        } else {
                            excelRow["Pt. Type"] = "";
                        }
                    } else {
                        excelRow["Pt. Type"] = sTemp[1]; // Send patient type
                    }
                }
                if (sTemp.Length > 2) {
                    excelRow["Pt. Sub-type"] = sTemp[2];
                }
                excelRow["Diagnosis"] = dr["diagnosis"];
                // The referred and transport cells follow the same pattern: a first line, then an
                // optional second line in its own column.
                sTemp = dr["referred"].ToString().Split('\r');
                excelRow["Referring Facility"] = sTemp[0];
                if (sTemp.Length > 1) {
                    excelRow["Referring Physician"] = sTemp[1];
                }
                sTemp = dr["transport"].ToString().Split('\r');
                excelRow["Transport"] = sTemp[0];
                if (sTemp.Length > 1) {
                    excelRow["Transport Team"] = sTemp[1];
                }
                excelRow["Issues"] = dr["issues"];

                myExcelData.Rows.Add(excelRow);
            }
        }

        /// <summary>
        /// Drops rows in place that fail the bool filter or the acceptance patterns.
        /// </summary>
        private void ProcessAgainstRules(DataTable data) {
            if (data == null || data.Rows.Count == 0) {
                return;
            }

            // Walking from the last row down keeps RemoveAt from shifting rows that have not been
            // checked yet.
            for (int row = data.Rows.Count - 1; row >= 0; row--) {
                DataRow drow = data.Rows[row];
                // The cast needs needsReview to hold a bool; a DBNull value would throw here.
                if (boolFilterChecked && !((bool)drow["needsReview"])) {
                    data.Rows.RemoveAt(row);
                }
                else if (!DataFilterUtility.MatchFound(drow["Acceptance"].ToString().Trim(), likePatientAcceptance, true)) {
                    data.Rows.RemoveAt(row);
                }
                else if (DataFilterUtility.MatchFound(drow["Acceptance"].ToString().Trim(), notLikePatientAcceptance, false)) {
                    data.Rows.RemoveAt(row);
                }
            }
        }

        /// <summary>
        /// Opens the filter dialog seeded with the current acceptance lists. The other three group
        /// pairs are passed as empty lists and are not read back.
        /// </summary>
        public void EditFilters() {
            using (var editFilters = new SearchFilterDialog(formFilterName, filterTitles,
                                                            likePatientAcceptance, notLikePatientAcceptance,
                                                            new List<string>(), new List<string>(),
                                                            new List<string>(), new List<string>(),
                                                            displayFont)) {
                if (editFilters.ShowDialog() == DialogResult.OK) {
                    // Only an OK result replaces the lists, and the new lists take effect on the
                    // next LoadData.
                    likePatientAcceptance = DataFilterUtility.StringToList(editFilters.group1Like);
                    notLikePatientAcceptance = DataFilterUtility.StringToList(editFilters.group1NotLike);
                }
            }
        }

        /// <summary>
        /// With saved filter "Weekly" and the bool filter checked, this gives "Calls With TRAUMA
        /// Data: Weekly, Search Calls Requiring Review".
        /// </summary>
        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(friendlyFormName);
            stringBuilder.Append(String.Format(": {0}", selectedFormFilter));

            if (boolFilterChecked) {
                stringBuilder.Append(String.Format(", {0}", boolFilterName));
            }

            return stringBuilder.ToString();
        }
        #endregion
    }
}
