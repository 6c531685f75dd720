/*
 * Builds the "calls with REACT data" report and sends it to a printer or to Excel. LoadData runs
 * the GetReactCalls stored procedure on every configured server and merges the rows into
 * reportDataTable. It then removes rows whose patient acceptance fails the like/not-like pattern
 * lists and flattens the rest into an 18-column table for Excel. Print uses the nine-column
 * reportDataTable, and ExportToExcel uses the flattened copy. Callers should set the dates, the
 * checkbox and the filter name before LoadData, and call LoadData before Print or ExportToExcel,
 * because both read tables that only LoadData fills.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using WELRITRO.BL.Data.SqlData;
using System.Management;
using WELRITRO.Common;
using System.Management.Instrumentation;
using System.Drawing;
using System.Windows.Forms;


namespace WELRITRO.BL.Data.Reports
{
    /// <summary>
    /// Implements the report-generator contract the host form reads; disposing releases the two
    /// data tables this instance creates.
    /// </summary>
    public class CallsHavingReactData : IReportGenerator, IDisposable
    {
        /// <summary>
        /// Patterns a row's patientAcceptance must match to survive ProcessAgainstRules;
        /// PopulateFilterInfo and EditFilters replace the whole list rather than appending to it.
        /// </summary>
        public List<string> likePatientAcceptance = new List<string>();
        /// <summary>
        /// Patterns that remove a row when its patientAcceptance matches; checked only for rows
        /// that already passed the like list.
        /// </summary>
        public List<string> notLikePatientAcceptance = new List<string>();

        /// <summary>
        /// Rebuilt by each BuildPrintGuide or BuildExcelPrintGuide call, so it always describes
        /// whichever output was prepared last.
        /// </summary>
        public DataTablePrintGuide printGuide { get; private set; }
        /// <summary>
        /// Reused for every server inside LoadData's using block and disposed when that block ends,
        /// so it holds nothing usable afterwards.
        /// </summary>
        private System.Data.DataSet addressInfo;
        /// <summary>
        /// Flattened copy of reportDataTable made by CreateExcelTableFromData; it stays null until
        /// LoadData has run.
        /// </summary>
        private System.Data.DataTable myExcelData;
        /// <summary>
        /// Only passed on to the filter dialog; it stays null when the one-argument constructor is
        /// used.
        /// </summary>
        public Font displayFont;
        /// <summary>
        /// Sent as the last argument of GetReactCalls on every server.
        /// </summary>
        private bool showArchives;
        #region IReportGenerator
        public System.Data.DataTable reportDataTable { get; private set; }
        public DateTime startDate { get; private set; }
        public DateTime endDate { get; private set; }
        public string dateInfo { get; private set; }
        public string filterInfo { get; private set; }
        /// <summary>
        /// Department number that SetFilterInfo turns into an acronym for its header text.
        /// </summary>
        public int fdNum { get; set; }
        public bool allowsDateRange { get; private set; }
        public string friendlyFormName { get; private set; }
        public bool allowsChooseDept { get; private set; }
        public bool allowsFormFilters { get; private set; }
        public string formFilterName { get; set; }
        public string selectedFormFilter { get; set; }
        /// <summary>
        /// Holds one title because only the dialog's first like/not-like group is used; EditFilters
        /// passes empty lists for the other groups.
        /// </summary>
        private List<string> filterTitles = new List<string> { "Patient Acceptance" };
        public bool hasBoolFilter { get; private set; }
        public string boolFilterName { get; private set; }
        /// <summary>
        /// Set by the caller; LoadData sends it to the stored procedure, and both filter-text
        /// builders name the checkbox when it is true.
        /// </summary>
        public bool boolFilterChecked { get; set; }
        #endregion

        /// <summary>
        /// Sets the capability flags the host reads to decide which controls to offer: date range,
        /// saved filters and one checkbox, but no department choice.
        /// </summary>
        public CallsHavingReactData(bool showArchives = false)
        {
                       
            //Specify specific functionality supported by this form
            allowsDateRange = true;
            allowsChooseDept = false;
            allowsFormFilters = true;
            hasBoolFilter = true;
            boolFilterName = "Search Calls Requiring Review";
            friendlyFormName = "Calls With REACT Data";
            formFilterName = "CallsWithReactData";
            this.showArchives = showArchives;
        }

        /// <summary>
        /// Chains to the other constructor first so the capability flags are set before the font is
        /// stored.
        /// </summary>
        public CallsHavingReactData(Font displayFont, bool showArchives) : this(showArchives)
        {
            this.displayFont = displayFont;
        }
        #region IDisposable
        // Dispose() calls Dispose(true)
        public void Dispose()
        {
            Dispose(true);
            // tell the GC that the Finalize process no longer needs
            // to be run for this object.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees both tables whatever the value of disposing; because the fields are then set to
        /// null, a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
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
        /// <summary>
        /// Describes the 18 columns of myExcelData; each list position must match the column order
        /// in CreateExcelTableFromData, so adding or moving a column means editing both methods. It
        /// returns false after a message box when there are no rows, which stops ExportToExcel.
        /// </summary>
        public bool BuildExcelPrintGuide()
        {
            if (myExcelData.Rows.Count == 0)
            {
                TopMostMessageBox.Show("There are no rows of data to be printed." + Environment.NewLine
                    + "Please modify your search such that it finds information.");
                return false;
            }
            int columnCount;
            List<bool> colInclusionList = new List<bool>();
            List<string> colNameList = new List<string>();
            List<string> colTypeList = new List<string>();
            List<string> colFormatStrings = new List<string>();
            List<int> columnWidths = new List<int>();
            List<float> excelColumnWidths = new List<float>();
            List<System.Windows.Forms.DataGridViewAutoSizeColumnMode> colModes = new List<System.Windows.Forms.DataGridViewAutoSizeColumnMode>();

            // This count must agree with the number of entries in the per-column lists below.
            columnCount = 18;
            colInclusionList.AddRange(new bool[] { true, true, true, true, true, true, true,
                true, true, true, true, true, true, true, true, true, true, true });
            colNameList.AddRange(new string[] { "Run Number", "Review", "Date", "Time", "Receiving Facility", "Receiving Physician",
                "Acceptance", "Pt. Last Name", "Pt. First Name", "Pt. Type", "Pt. Sub-type", "Diagnosis", "Referring Facility", "Facility Number",
                "Referring Physician","Transport", "Transport Team", "Issues"});
            // The Review entry is "YesBlank" because that column holds a Boolean in myExcelData;
            // all other columns are plain text.
            colTypeList.AddRange(new string[] { "String", "YesBlank", "String", "String", "String", "String", "String","String", 
                "String", "String", "String", "String", "String", "String", "String", "String", "String", "String"});
            colFormatStrings.AddRange(new string[] { "", "", "", "", "", "", "","", 
                "", "", "", "", "", "", "", "", "" });

            // One Excel width per column, in the same order; columnWidths is left empty for the
            // Excel guide.
            excelColumnWidths.AddRange(new float[] { 15.0f, 10.0f, 10.0f, 10.0f, 35.0f,35.0f,
                                        15.0f, 35.0f,35.0f, 15.0f,20.0f,35.0f,
                                        35.0f, 20.0f,35.0f, 10.0f,35.0f,35.0f});
            colModes.AddRange(new DataGridViewAutoSizeColumnMode[] { DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.Fill,
                   DataGridViewAutoSizeColumnMode.Fill, DataGridViewAutoSizeColumnMode.AllCells,DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
                   DataGridViewAutoSizeColumnMode.AllCells,DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.Fill, DataGridViewAutoSizeColumnMode.Fill, DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
                   DataGridViewAutoSizeColumnMode.AllCells,DataGridViewAutoSizeColumnMode.AllCells});
            printGuide = new DataTablePrintGuide(columnCount, colInclusionList, colNameList, colTypeList, colFormatStrings, columnWidths, colModes, true, excelColumnWidths);
            return true;
        }
        /// <summary>
        /// Describes the nine columns of reportDataTable for printing, taking headers from the
        /// captions LoadData assigns, so the stored procedure's first nine columns decide what is
        /// printed.
        /// </summary>
        public bool BuildPrintGuide()
        {
            if (reportDataTable.Rows.Count == 0)
            {
                TopMostMessageBox.Show("There are no rows of data to be printed." + Environment.NewLine
                    + "Please modify your search such that it finds information.");
                return false;
            }
            int columnCount;
            List<bool> colInclusionList = new List<bool>();
            List<string> colNameList = new List<string>();
            List<string> colTypeList = new List<string>();
            List<string> colFormatStrings = new List<string>();
            List<int> columnWidths = new List<int>();
            List<float> excelColumnWidths = new List<float>();
            List<System.Windows.Forms.DataGridViewAutoSizeColumnMode> colModes = new List<System.Windows.Forms.DataGridViewAutoSizeColumnMode>();

            columnCount = 9;
            colInclusionList.AddRange(new bool[] { true, true, true, true, true, true, true, true, true });
            colNameList.AddRange(new string[] { reportDataTable.Columns[0].Caption, reportDataTable.Columns[1].Caption, reportDataTable.Columns[2].Caption, 
                reportDataTable.Columns[3].Caption, reportDataTable.Columns[4].Caption, reportDataTable.Columns[5].Caption, reportDataTable.Columns[6].Caption, 
                reportDataTable.Columns[7].Caption, reportDataTable.Columns[8].Caption });
            colTypeList.AddRange(new string[] { "String", "YesBlank", "String", "String", "String", "String", "String","String", "String" });
            colFormatStrings.AddRange(new string[] { "", "", "", "", "", "", "","", "" });
            // Print widths for the nine columns, paired by position with the captions above.
            columnWidths.AddRange(new int[] { 240, 240, 250, 300, 300, 260, 260, 250, 300});
            excelColumnWidths.AddRange(new float[] { 14.0f, 7.0f, 20.0f, 20.0f, 20.0f, 
                                        13.0f,24.0f, 18.0f,15.0f });
            colModes.AddRange(new DataGridViewAutoSizeColumnMode[] { DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,
                                        DataGridViewAutoSizeColumnMode.Fill, DataGridViewAutoSizeColumnMode.Fill,
                                        DataGridViewAutoSizeColumnMode.AllCells, DataGridViewAutoSizeColumnMode.AllCells,DataGridViewAutoSizeColumnMode.AllCells,
                                        DataGridViewAutoSizeColumnMode.AllCells});
            printGuide = new DataTablePrintGuide(columnCount, colInclusionList, colNameList, colTypeList, colFormatStrings, columnWidths, colModes, true, excelColumnWidths);
            return true;
        }
        /// <summary>
        /// Exports only when a guide could be built; the table handed over is a fresh copy made by
        /// DefaultView.ToTable.
        /// </summary>
        public void ExportToExcel()
        {
            if (BuildExcelPrintGuide())
            {
                // This local string hides the filterInfo property, so the text SetFilterInfo
                // builds is not used in the export.
                string filterInfo = BuildFilterString();
                using (DataToExcel dataToExcel = new DataToExcel(dateInfo, filterInfo, 
                    Environment.UserName, myExcelData.DefaultView.ToTable(), printGuide, "REACT Calls", "REACT Calls", "", true))
                {
                    dataToExcel.Execute();
                }
            }
        }
        /// <summary>
        /// Prints the nine-column table with the same header text the Excel export uses.
        /// </summary>
        public void Print()
        {
            if (BuildPrintGuide())
            {
                string filterInfo = BuildFilterString();
                using (PrintDataTable printDataTable = new PrintDataTable(dateInfo, filterInfo,
                Environment.UserName, this.reportDataTable.DefaultView.ToTable(), printGuide,
                "REACT Calls", "REACT Calls", PrintDataTable.PRINTTYPE.Print, ""))
                {
                    printDataTable.Execute();
                }
            }
        }
        /// <summary>
        /// Builds the header text for print and export. For example, with the checkbox on and
        /// likePatientAcceptance {"Accepted"}, the result is "Filtered by:\nSearch Calls Requiring
        /// Review\nPatient Acceptance: LIKE Accepted  \n".
        /// </summary>
        private string BuildFilterString()
        {
            StringBuilder filterInfo = new StringBuilder();
            filterInfo.AppendLine("Filtered by:");
            if (this.boolFilterChecked)
            {
                filterInfo.AppendLine(this.boolFilterName);
            }
            if (likePatientAcceptance.Count + notLikePatientAcceptance.Count > 0)
            {
                filterInfo.Append("Patient Acceptance: ");
                foreach (string s in likePatientAcceptance)
                {
                    filterInfo.Append(String.Format("LIKE {0}  ", s));
                }
                foreach (string s in notLikePatientAcceptance)
                {
                    filterInfo.Append(String.Format("NOT LIKE {0}  ", s));
                }
                filterInfo.AppendLine();
            }
            // Converts the platform line breaks that AppendLine writes into single "\n"
            // characters.
            return filterInfo.ToString().Replace(Environment.NewLine, "\n");
        }
        /// <summary>
        /// Pushes the end to 23:59:59 of the same day so calls made on the last selected day are
        /// included; dateInfo shows both ends in the current culture's short date format.
        /// </summary>
        public void SetDateInfo(DateTime start, DateTime end)
        {
            startDate = start;
            endDate = end + new TimeSpan(23, 59, 59);
            dateInfo = startDate.ToString("d") + " to " + endDate.ToString("d");
        }
        /// <summary>
        /// Fills the filterInfo property with the department acronym and the checkbox name; Print
        /// and ExportToExcel build their own text instead.
        /// </summary>
        public void SetFilterInfo()
        {
            StringBuilder filterInfo = new StringBuilder();
            filterInfo.AppendLine(String.Format("Filtered by: {0}", SiteParameters.GetFDAcronym(fdNum)));
            if (this.boolFilterChecked)
            {
                filterInfo.AppendLine(this.boolFilterName);
            }
            this.filterInfo = filterInfo.ToString().Replace(Environment.NewLine, "\n");
        }
        
        /// <summary>
        /// Loads the like/not-like lists saved under selectedFormFilter. If no saved row has that
        /// name, the lists keep their current values; if several match, the last one wins.
        /// </summary>
        private void PopulateFilterInfo()
        {
            using (SqlDataThread mySql = new SqlDataThread(SqlDataThread.accessParms[0]))
            {
                DataSet filters;
                filters = mySql.GetSearchFilters(formFilterName);
                if (filters != null && filters.Tables.Count > 0)
                {
                    // Uses case-sensitive string equality, so a saved name must match
                    // selectedFormFilter exactly.
                    foreach (DataRow row in filters.Tables[0].AsEnumerable().Where(dr => dr.Field<String>("Name")
                        == selectedFormFilter))
                    {
                        likePatientAcceptance = DataFilterUtility.StringToList(row.Field<String>("G1Like"));
                        notLikePatientAcceptance = DataFilterUtility.StringToList(row.Field<String>("G1NotLike"));
                    }
                    return;
            }
            }
        }
        /// <summary>
        /// Reloads the report from every server: it applies a saved filter if one is named, merges
        /// all servers' rows, sets captions, drops rows that fail the acceptance patterns, then
        /// rebuilds the Excel table.
        /// </summary>
        public void LoadData()
        {
            if (!String.IsNullOrWhiteSpace(selectedFormFilter))
            {
                PopulateFilterInfo();
            }
            // Ensures the schema is cloned only once, from the first server that returns a table,
            // and later servers' rows are imported into it.
            bool hasSchema = false;
            if (reportDataTable != null)
            {
                reportDataTable.Dispose();
            }
            reportDataTable = new DataTable();
            using (addressInfo = new DataSet())
            {
                    // Counts servers from zero; the index goes to the stored procedure as text in
                    // its first argument.
                    int i = -1;
                    foreach (ServerAccess oneSite in SqlDataThread.accessParms)
                    {
                        i++;
                        using (SqlDataThread mySql = new SqlDataThread(oneSite))
                    {
                            // Clears the previous server's rows so they are not imported a second
                            // time.
                            addressInfo.Clear();
                        mySql.FillDataAdapterFromStoredProcWithArguments("GetReactCalls", addressInfo, "Addresses",
                            new object[] { i.ToString(), boolFilterChecked, startDate, endDate, showArchives});
                        if (addressInfo.Tables.Count > 0)
                        {
                            if (!hasSchema)
                            {
                                // Clone copies columns but no rows, replacing the empty table
                                // created above.
                                reportDataTable = addressInfo.Tables[0].Clone();
                                hasSchema = true;
                            }
                            foreach (DataRow row in addressInfo.Tables[0].Rows)
                            {
                                // Trims diagnosis and issues and turns CRLF into LF before the row
                                // is copied into the merged table.
                                row["diagnosis"] = row["diagnosis"].ToString().Trim().Replace("\r\n", "\n");
                                row["issues"] = row["issues"].ToString().Trim().Replace("\r\n", "\n");
                                reportDataTable.ImportRow(row);
                            }
                        }
                    }
                }
            }
            if (reportDataTable != null)
            {
                // These captions become the print column headers in BuildPrintGuide.
                reportDataTable.Columns["RunNumber"].Caption = "Run Number";
                reportDataTable.Columns["timeAddr"].Caption = "Time / Recv'd By";
                reportDataTable.Columns["needsReview"].Caption = "Review";
                reportDataTable.Columns["issues"].Caption = "Issues Logged with Incident";
                reportDataTable.Columns["diagnosis"].Caption = "Diagnosis";
                reportDataTable.Columns["patientAcceptance"].Caption = "Acceptance";
                reportDataTable.Columns["Name"].Caption = "Patient";
                reportDataTable.Columns["referred"].Caption = "Referred By";
                reportDataTable.Columns["transport"].Caption = "Transport";
            }
            // Filtering comes before the Excel table is built, so print and export show the same
            // rows.
            ProcessAgainstRules(reportDataTable);
            CreateExcelTableFromData();
        }
        /// <summary>
        /// Splits the multi-line cells of each report row at '\r' into separate Excel columns. For
        /// example, timeAddr "date time\rFacility\rPhysician" fills Date, Time, Receiving Facility
        /// and Receiving Physician.
        /// </summary>
        private void CreateExcelTableFromData()
        {
            if (myExcelData != null) { myExcelData.Dispose(); }
            myExcelData = new System.Data.DataTable();
            myExcelData.Columns.Add("Run Number", typeof(string));
            myExcelData.Columns.Add("Review", typeof(Boolean));
            myExcelData.Columns.Add("Date", typeof(String));
            myExcelData.Columns.Add("Time", typeof(String));
            myExcelData.Columns.Add("Receiving Facility", typeof(String));
            myExcelData.Columns.Add("Receiving Physician", typeof(String));
            myExcelData.Columns.Add("Acceptance", typeof(String));
            myExcelData.Columns.Add("Pt. Last Name", typeof(String));
            myExcelData.Columns.Add("Pt. First Name", typeof(String));
            myExcelData.Columns.Add("Pt. Type", typeof(String));
            myExcelData.Columns.Add("Pt. Sub-type", typeof(String));
            myExcelData.Columns.Add("Diagnosis", typeof(String));
            myExcelData.Columns.Add("Referring Facility", typeof(String));
            myExcelData.Columns.Add("Facility Number", typeof(String));
            myExcelData.Columns.Add("Referring Physician", typeof(String));
            myExcelData.Columns.Add("Transport", typeof(String));
            myExcelData.Columns.Add("Transport Team", typeof(String));
            myExcelData.Columns.Add("Issues", typeof(String));
            DateTime entryDate;
            foreach (DataRow row in reportDataTable.Rows)
            {
                DataRow newRow = myExcelData.NewRow();
                // DataRow lookups by name ignore case when there is no exact match, so "runNumber"
                // finds the RunNumber column.
                newRow["Run Number"] = row["runNumber"];
                newRow["Review"] = row["needsReview"];
                string[] split = row["timeAddr"].ToString().Split(new char[] { '\r' });
                // The first timeAddr segment is parsed as a date and time; Date is written as
                // yyyy/MM/dd.
                entryDate = DateTime.Parse(split[0]);
                newRow["Date"] = entryDate.ToString("yyyy/MM/dd");
                // The site parameter is read again for every row and defaults to "False"; when it
                // is true, Time holds "A:" plus the timeAddr time and "\nD:" plus the DispatchTime
                // column's time.
                if (!bool.Parse(SiteParameters.GetSiteParameterValue(0, "ShowDispatchTime", "False")[0]))
                {
                    newRow["Time"] = entryDate.ToString("HH:mm:ss");
                }
                else
                {
                    newRow["Time"] = "A:" + entryDate.ToString("HH:mm:ss") + "\nD:" + DateTime.Parse(row["DispatchTime"].ToString()).ToString("HH:mm:ss");
                }
                if (split.Length > 1)
                {
                    newRow["Receiving Facility"] = split[1];
                }
                if (split.Length > 2)
                {
                    newRow["Receiving Physician"] = split[2];
                }
                newRow["Facility Number"] = row["facNum"].ToString();
                newRow["Acceptance"] = row["patientAcceptance"];
                // Name is split into "Last,First", then type, then sub-type. For example, "Smith,
                // Ann\rAdult\rCardiac" gives Last "Smith", First " Ann" with its leading space,
                // Type "A" or "Adult", and Sub-type "Cardiac".
                split = row["Name"].ToString().Split(new char[] { '\r' });
                string[] split2 = split[0].Split(new char[] { ',' });
                newRow["Pt. Last Name"] = split2[0];
                if (split2.Length > 1)
                {
                    newRow["Pt. First Name"] = split2[1];
                }
                else
                {
                    newRow["Pt. First Name"] = "";
                }
                // A name that is only a comma clears the last name; the first name was already set
                // to the empty text after the comma.
                if (split[0].Trim() == ",")
                {
                    newRow["Pt. Last Name"] = "";
                }
                if (split.Length > 1)
                {
                    // Defaults to "true"; when true, only the first character of the type is kept,
                    // and an empty type stays empty.
                    if (bool.Parse(SiteParameters.GetSiteParameterValue(0, "UseREACTPatientInitials","true")[0]))
                    {
                        if (split[1].Length > 0)
                        {
                            newRow["Pt. Type"] = split[1].Substring(0, 1);                            
                        }
                        else
                        {
                            newRow["Pt. Type"] = "";
                        }
                    }
                    else
                    {
                        newRow["Pt. Type"] = split[1];
                    }
                }
                if (split.Length > 2)
                {
                    newRow["Pt. Sub-type"] = split[2];
                }
                newRow["Diagnosis"] = row["diagnosis"];
                // Referred holds the facility, then the physician on the next segment.
                split = row["referred"].ToString().Split(new char[] { '\r' });
                newRow["Referring Facility"] = split[0];
                if (split.Length > 1)
                {
                    newRow["Referring Physician"] = split[1];
                }
                // Transport holds the transport, then the team on the next segment.
                split = row["transport"].ToString().Split(new char[] { '\r' });
                newRow["Transport"] = split[0];
                if (split.Length > 1)
                {
                    newRow["Transport Team"] = split[1];
                }
                newRow["Issues"] = row["issues"];
                myExcelData.Rows.Add(newRow);
            }
        }
        /// <summary>
        /// Removes rows in place: a row stays only if its trimmed patientAcceptance matches the
        /// like list and does not match the not-like list.
        /// </summary>
        private void ProcessAgainstRules(DataTable data)
        {
            if (data == null || data.Rows.Count == 0)
            {
                return;
            }
            // Walks from the last row back to the first so RemoveAt does not shift rows that have
            // not yet been visited.
            for (int i = data.Rows.Count - 1; i >= 0; i--)
            {
                DataRow row = data.Rows[i];
                if (!DataFilterUtility.MatchFound(row["patientAcceptance"].ToString().Trim(), this.likePatientAcceptance, true))
                {
                    data.Rows.RemoveAt(i);
                }
                else if (DataFilterUtility.MatchFound(row["patientAcceptance"].ToString().Trim(), this.notLikePatientAcceptance, false))
                {
                    data.Rows.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// Opens the filter dialog with the current lists; OK replaces both lists with the dialog's
        /// group-one text, while Cancel leaves them unchanged. Nothing is reloaded until LoadData
        /// runs, and LoadData may overwrite these lists if selectedFormFilter names a saved filter.
        /// </summary>
        public void EditFilters()
        {
            using (SearchFilterDialog frmFilter = new SearchFilterDialog(this.formFilterName,
                                this.filterTitles, this.likePatientAcceptance, this.notLikePatientAcceptance,
                                new List<string>(), new List<string>(), new List<string>(), new List<string>(), this.displayFont))
            {
                if (frmFilter.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.likePatientAcceptance = DataFilterUtility.StringToList(frmFilter.group1Like);
                    this.notLikePatientAcceptance = DataFilterUtility.StringToList(frmFilter.group1NotLike);
                }
            }
        }
        
        /// <summary>
        /// ToString method
        /// </summary>
        public override string ToString()
        {
            // Gives, for example, "Calls With REACT Data: MyFilter, Search Calls Requiring
            // Review"; with no filter selected, nothing follows the colon.
            StringBuilder concatenation = new StringBuilder();
            concatenation.Append(this.friendlyFormName);
            concatenation.Append(String.Format(": {0}", this.selectedFormFilter));
            if (this.boolFilterChecked)
            {
                concatenation.Append(String.Format(", {0}", this.boolFilterName));
            }
            return concatenation.ToString();
        }
    }
}
