/*
 * Builds a report of interfacility transport calls collected from every configured database,
 * filters the calls by patient-acceptance patterns, and prints them or exports them to Excel.
 * LoadData loads any saved filter, calls the GetIFTCalls stored procedure once per entry in
 * SqlDataThread.accessParms, and merges the results into reportDataTable. It then renames
 * captions, removes rows that fail the like/not-like rules, and builds myExcelData, which splits
 * the combined multi-line columns into separate fields. Print and ExportToExcel each build a print
 * guide first, then pass a copy of their table, with some columns dropped, to PrintDataTable or
 * DataToExcel. SetDateInfo has to run before LoadData so the date range is set, and LoadData has
 * to run before Print or ExportToExcel, because both read tables that are null until it has run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using WELRITRO.BL.Data.SqlData;

namespace WELRITRO.BL.Data.Reports
{
  public class CallsHavingIFTData : IReportGenerator, IDisposable
  {
    #region class members
    /// <summary>
    /// Patterns that a row's patientAcceptance must match to be kept; PopulateFilterInfo and
    /// EditFilters replace the whole list, and BuildFilterString lists it as LIKE entries.
    /// </summary>
    public List<string> likePatientAcceptance;
    /// <summary>
    /// Patterns that remove a row when its patientAcceptance matches; it is replaced and listed the
    /// same way as likePatientAcceptance.
    /// </summary>
    public List<string> notLikePatientAcceptance;
    #endregion

    #region class members
    /// <summary>
    /// Scratch data set reused for every database in LoadData, where it is cleared before each
    /// query and disposed at the end of the using block.
    /// </summary>
    private DataSet addressInfo;
    /// <summary>
    /// Copy of the report with the combined columns split out; it is rebuilt by
    /// CreateExcelTableFromData at the end of every LoadData and stays null until then.
    /// </summary>
    private DataTable myExcelData;
    public Font displayFont;
    /// <summary>
    /// Passed straight to the stored procedure as its last argument.
    /// </summary>
    private bool showArchives;
    #endregion

    #region IReportGenerator Members
    public DataTablePrintGuide printGuide { get; private set; }
    public DataTable reportDataTable { get; private set; }
    public DateTime startDate { get; private set; }
    public DateTime endDate { get; private set; }
    public string dateInfo { get; private set; }
    public string filterInfo { get; private set; }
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
    /// <summary>
    /// Single group title handed to SearchFilterDialog, matching the one like/not-like pair this
    /// report filters on.
    /// </summary>
    private List<string> filterTitles = new List<string> { "Patient Acceptance" };

    #region IDisposable Members

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Both tables are released whatever the disposing flag says, and setting the fields to null
    /// makes a second Dispose call do nothing.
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
    #endregion

    #region constructors
    /// <summary>
    /// Sets the capability flags the report host reads; both pattern lists start empty so
    /// BuildFilterString and ProcessAgainstRules can read their counts before any filter is chosen.
    /// </summary>
    public CallsHavingIFTData(bool showArchives = false)
    {
      //std parameters
      allowsDateRange = true;
      allowsChooseDept = false;
      allowsFormFilters = true;

      //custom
      hasBoolFilter = true;
      boolFilterName = "Search Calls Requiring Review";

      //unchanging values
      friendlyFormName = "Calls With IFT Data";
      formFilterName = "CallsWithIFTData";
      this.showArchives = showArchives;

      likePatientAcceptance = new List<string>();
      notLikePatientAcceptance = new List<string>();
    }

    /// <summary>
    /// The font is only used to display the SearchFilterDialog opened by EditFilters.
    /// </summary>
    public CallsHavingIFTData(Font displayFont, bool showArchives)
      : this(showArchives)
    {
      this.displayFont = displayFont;
    }
    #endregion

    #region public methods
    /// <summary>
    /// Describes the 12 columns that ExportToExcel sends, which are the 13 columns of myExcelData
    /// minus Acceptance; captions must stay in the same order as CreateExcelTableFromData adds its
    /// columns.
    /// </summary>
    public bool BuildExcelPrintGuide()
    {
      if (myExcelData.Rows.Count == 0)
      {
        WELRITRO.Common.TopMostMessageBox.Show("There are no rows of data to be printed." + Environment.NewLine +
                          "Please modify your search such that it finds information.");
        return false;
      }

      // Must equal the length of every per-column list below, including the 12 auto-size modes.
      int numColumns = 12;
      List<bool> includeColumn = new List<bool>();
      List<string> columnCaptions = new List<string>();
      List<string> columnFormats = new List<string>();
      List<string> columnTotalType = new List<string>();
      List<int> reportTableWidths = new List<int>();
      List<float> columnWidths = new List<float>();
      List<DataGridViewAutoSizeColumnMode> autoSizing = new List<DataGridViewAutoSizeColumnMode>();

      includeColumn.AddRange(new[] { true, true, true, true, true, true, true, true, true, true, true, true });
      columnCaptions.AddRange(new[] { "Run Number", "Review", "Date", "Time", "Pt. Last Name", "Pt. First Name", "Pt. Type", "Pt. Sub-type", "Diagnosis",
        "Transport", "Transport Team", "Issues"});
      columnFormats.AddRange(new[] { "String", "YesBlank", "String", "String", "String", "String", "String", "String", "String", "String", "String", "String" });
      columnTotalType.AddRange(new[] { "", "", "", "", "", "", "", "", "", "", "", "" });
      columnWidths.AddRange(new[] { 15f, 10f, 10f, 10f, 35f, 35f, 15f, 20f, 35f, 10f, 35f, 35f });
      autoSizing.AddRange(new[] {  DataGridViewAutoSizeColumnMode.AllCells,
                                   DataGridViewAutoSizeColumnMode.AllCells,
                                   DataGridViewAutoSizeColumnMode.AllCells,
                                   DataGridViewAutoSizeColumnMode.Fill,
                                   DataGridViewAutoSizeColumnMode.AllCells,
                                   DataGridViewAutoSizeColumnMode.AllCells,
                                   DataGridViewAutoSizeColumnMode.AllCells,
                                   DataGridViewAutoSizeColumnMode.AllCells,
                                   DataGridViewAutoSizeColumnMode.AllCells,
                                   DataGridViewAutoSizeColumnMode.AllCells,
                                   DataGridViewAutoSizeColumnMode.AllCells,
                                   DataGridViewAutoSizeColumnMode.AllCells

      });

      printGuide = new DataTablePrintGuide(
        numColumns, includeColumn, columnCaptions, columnFormats, columnTotalType,
        reportTableWidths, autoSizing, true, columnWidths);
      return true;
    }

    /// <summary>
    /// Sets up the print guide for the report table.
    /// </summary>
    /// <returns>False when there is no data to print.</returns>
    public bool BuildPrintGuide()
    {
      // reportDataTable is only created by LoadData, so this check needs LoadData to have run
      // first.
      if (reportDataTable.Rows.Count == 0)
      {
        WELRITRO.Common.TopMostMessageBox.Show("There are no rows of data to be printed." + Environment.NewLine +
                          "Please modify your search such that it finds information.");
        return false;
      }

      int numColumns = 7;
      List<bool> includeColumn = new List<bool>();
      List<string> columnCaptions = new List<string>();
      List<string> columnFormats = new List<string>();
      List<string> columnTotalType = new List<string>();
      List<int> reportTableWidths = new List<int>();
      List<float> columnWidths = new List<float>();
      List<DataGridViewAutoSizeColumnMode> autoSizing = new List<DataGridViewAutoSizeColumnMode>();

      includeColumn.AddRange(new[] { true, true, true, true, true, true, true });
      // Source indices 0–4, 6 and 8 are the columns left in positions 0–6 after Print removes
      // columns 7 and 5 from its copy, so captions line up with the printed table.
      columnCaptions.AddRange(new[] { reportDataTable.Columns[0].Caption,
                                      reportDataTable.Columns[1].Caption,
                                      reportDataTable.Columns[2].Caption,
                                      reportDataTable.Columns[3].Caption,
                                      reportDataTable.Columns[4].Caption,
                                      reportDataTable.Columns[6].Caption,
                                      reportDataTable.Columns[8].Caption });
      columnFormats.AddRange(new[] { "String", "YesBlank", "String", "String", "String", "String", "String" });
      columnTotalType.AddRange(new[] { "", "", "", "", "", "", "" });
      reportTableWidths.AddRange(new[] { 240, 240, 250, 300, 300, 260, 300 });
      columnWidths.AddRange(new[] { 14f, 7f, 20f, 20f, 20f, 24f, 15f });
      autoSizing.AddRange(new[] { DataGridViewAutoSizeColumnMode.AllCells,
                                 DataGridViewAutoSizeColumnMode.AllCells,
                                 DataGridViewAutoSizeColumnMode.AllCells,
                                 DataGridViewAutoSizeColumnMode.Fill,
                                 DataGridViewAutoSizeColumnMode.Fill,
                                 DataGridViewAutoSizeColumnMode.AllCells,
                                 DataGridViewAutoSizeColumnMode.AllCells });

      printGuide = new DataTablePrintGuide(
        numColumns, includeColumn, columnCaptions, columnFormats, columnTotalType,
        reportTableWidths, autoSizing, true, columnWidths);
      return true;
    }

    public void ExportToExcel()
    {
      if (BuildExcelPrintGuide())
      {
        // This local string, not the filterInfo property set by SetFilterInfo, is what goes to the
        // exporter.
        string filterInfo = BuildFilterString();

        // ToTable gives a separate table that follows the view's current sort and filter, so
        // removing a column below leaves myExcelData intact for later exports.
        DataTable excelData = myExcelData.DefaultView.ToTable();
        // Index 4 is Acceptance, and dropping it leaves the 12 columns the Excel print guide
        // describes.
        excelData.Columns.RemoveAt(4);

        using (DataToExcel d = new DataToExcel(dateInfo, filterInfo, Environment.UserName, excelData,
                                               printGuide, "Interfacility Calls", "IFT Calls", "", true))
        {
          d.Execute();
        }
      }
    }

    public void Print()
    {
      if (BuildPrintGuide())
      {
        string filterInfo = BuildFilterString();

        DataTable reportData = reportDataTable.DefaultView.ToTable();
        // Column 7 is removed before column 5 so that index 5 still refers to the original column;
        // the reverse order would shift column 7 to 6 first.
        reportData.Columns.RemoveAt(7);
        reportData.Columns.RemoveAt(5);
        using (PrintDataTable p = new PrintDataTable(dateInfo, filterInfo, Environment.UserName, reportData,
                                                     printGuide, "Interfacility Calls", "Interfacility Calls", 
                                                     PrintDataTable.PRINTTYPE.Print, ""))
        {
          p.Execute();
        }
      }
    }

    /// <summary>
    /// With the review box checked, like ["A"] and not-like ["B"], the result is "Filtered
    /// by:\nSearch Calls Requiring Review\nPatient Acceptance: LIKE A  NOT LIKE B  \n".
    /// </summary>
    private string BuildFilterString()
    {
      StringBuilder sb = new StringBuilder();
      sb.AppendLine("Filtered by:");
      if (boolFilterChecked)
      {
        sb.AppendLine(boolFilterName);
      }
      if ((this.likePatientAcceptance.Count + this.notLikePatientAcceptance.Count) > 0)
      {
        sb.Append("Patient Acceptance: ");
        foreach (string item in this.likePatientAcceptance)
        {
          sb.Append(string.Format("LIKE {0}  ", item));
        }
        foreach (string item in this.notLikePatientAcceptance)
        {
          sb.Append(string.Format("NOT LIKE {0}  ", item));
        }
        sb.AppendLine();
      }
      // AppendLine writes Environment.NewLine, which is converted here to a bare \n for the print
      // and export headers.
      return sb.ToString().Replace(Environment.NewLine, "\n");
    }

    public void SetDateInfo(DateTime start, DateTime end)
    {
      this.startDate = start;
      // Adding 23:59:59 makes a midnight end date cover the whole of its last day, so calls logged
      // that afternoon still fall inside the range sent to the stored procedure.
      this.endDate = end + new TimeSpan(23, 59, 59);
      dateInfo = this.startDate.ToString("d") + " to " + this.endDate.ToString("d");
    }

    /// <summary>
    /// Unlike BuildFilterString, this names the department from fdNum and leaves out the acceptance
    /// patterns; Print and ExportToExcel do not use its result.
    /// </summary>
    public void SetFilterInfo()
    {
      StringBuilder sb = new StringBuilder();
      sb.AppendLine(string.Format("Filtered by: {0}", SiteParameters.GetFDAcronym(this.fdNum)));
      if (boolFilterChecked)
      {
        sb.AppendLine(boolFilterName);
      }
      this.filterInfo = sb.ToString().Replace(Environment.NewLine, "\n");
    }

    /// <summary>
    /// Reads saved filters from the first database only and copies the patterns of the filter named
    /// selectedFormFilter; if several rows share that name the last one wins, and if none match the
    /// lists keep their current contents.
    /// </summary>
    private void PopulateFilterInfo()
    {
      using (SqlDataThread sqlUtil = new SqlDataThread(SqlDataThread.accessParms[0]))
      {
        DataSet ds = sqlUtil.GetSearchFilters(this.formFilterName);
        if ((ds != null) && (ds.Tables.Count > 0))
        {
          IEnumerable<DataRow> qry = from dr in ds.Tables[0].AsEnumerable()
                                     where dr.Field<string>("Name") == this.selectedFormFilter
                                     select dr;

          foreach (DataRow dr in qry)
          {
            this.likePatientAcceptance = DataFilterUtility.StringToList(dr.Field<string>("G1Like"));
            this.notLikePatientAcceptance = DataFilterUtility.StringToList(dr.Field<string>("G1NotLike"));
          }
        }
      }
    }

    public void LoadData()
    {
      if (!string.IsNullOrWhiteSpace(selectedFormFilter))
      {
        PopulateFilterInfo();
      }

      bool hasSchema = false;

      // The previous result is disposed before a new table replaces it, so repeated loads do not
      // keep old tables alive.
      if (reportDataTable != null)
      {
        reportDataTable.Dispose();
      }

      this.reportDataTable = new DataTable();
      using (addressInfo = new DataSet())
      {
        //loop over our different databases
        int fdIndex = -1;
        foreach (var accessParm in SqlDataThread.accessParms)
        {
          fdIndex++;
          // Clearing empties the tables left by the previous database so their rows are not
          // imported a second time.
          this.addressInfo.Clear();
          using (SqlDataThread sqlUtil = new SqlDataThread(accessParm))
          {
            sqlUtil.FillDataAdapterFromStoredProcWithArguments("GetIFTCalls", 
                                                                this.addressInfo, 
                                                                "Addresses",
                                                                fdIndex.ToString(), 
                                                                boolFilterChecked, 
                                                                this.startDate, 
                                                                this.endDate, 
                                                                showArchives);
          }

          if (addressInfo.Tables.Count > 0)
          {
            // The schema comes from the first database that returns a table; later tables are
            // imported into it with ImportRow, which copies values by column name.
            if (!hasSchema)
            {
              this.reportDataTable = addressInfo.Tables[0].Clone();
              hasSchema = true;
            }
            foreach (DataRow row in addressInfo.Tables[0].Rows)
            {
              // Trimming and turning CRLF into LF are done on the source row before import, so
              // only the cleaned text reaches reportDataTable.
              row["diagnosis"] = row["diagnosis"].ToString().Trim().Replace("\r\n", "\n");
              row["issues"] = row["issues"].ToString().Trim().Replace("\r\n", "\n");
              reportDataTable.ImportRow(row);
            }
          }
        }
      }

      //change the heading captions (for printing and excel only)...
      if (reportDataTable != null)
      {
        // These captions are what BuildPrintGuide reads for the printed headings.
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

      //remove calls that do not match the pt acceptance
      ProcessAgainstRules(reportDataTable);

      //create a version of export data that has the combined columns split out
      CreateExcelTableFromData();
    }

    /// <summary>
    /// Builds myExcelData from the already filtered reportDataTable, so rows removed by
    /// ProcessAgainstRules never reach the export.
    /// </summary>
    private void CreateExcelTableFromData()
    {
      if (myExcelData != null) { myExcelData.Dispose(); myExcelData = null; }
      
      myExcelData = new DataTable();

      myExcelData.Columns.Add("Run Number", typeof(string));
      // Typed as bool so the "YesBlank" column format in the Excel print guide applies to it.
      myExcelData.Columns.Add("Review", typeof(bool));
      myExcelData.Columns.Add("Date", typeof(string));
      myExcelData.Columns.Add("Time", typeof(string));
      myExcelData.Columns.Add("Acceptance", typeof(string));
      myExcelData.Columns.Add("Pt. Last Name", typeof(string));
      myExcelData.Columns.Add("Pt. First Name", typeof(string));
      myExcelData.Columns.Add("Pt. Type", typeof(string));
      myExcelData.Columns.Add("Pt. Sub-type", typeof(string));
      myExcelData.Columns.Add("Diagnosis", typeof(string));
      myExcelData.Columns.Add("Transport", typeof(string));
      myExcelData.Columns.Add("Transport Team", typeof(string));
      myExcelData.Columns.Add("Issues", typeof(string));

      string[] timeAddrValues;
      foreach (DataRow row in reportDataTable.Rows)
      {
        DataRow newRow = myExcelData.NewRow();
        newRow["Run Number"] = row["runNumber"];
        newRow["Review"] = row["needsReview"];

        // timeAddr holds several values split by carriage returns, and the first must parse as a
        // date and time. DateTime.Parse throws if it does not, and the same holds for DispatchTime
        // when it is shown.
        timeAddrValues = (row["timeAddr"].ToString()).Split('\r');
        DateTime addrTime = DateTime.Parse(timeAddrValues[0]);
        // The first timeAddr line is split into a sortable date and a separate time column.
        newRow["Date"] = addrTime.ToString("yyyy/MM/dd");
        // The ShowDispatchTime site parameter defaults to "False"; when it is true the cell holds
        // two lines, for example "A:14:05:00\nD:14:07:30".
        if (!bool.Parse(SiteParameters.GetSiteParameterValue(0, "ShowDispatchTime", "False")[0]))
        {
          newRow["Time"] = addrTime.ToString("HH:mm:ss");
        }
        else
        {
          newRow["Time"] = "A:" + addrTime.ToString("HH:mm:ss") + "\n"
                         + "D:" + DateTime.Parse(row["DispatchTime"].ToString()).ToString("HH:mm:ss");
        }

        // Name holds up to three lines split by \r, as in "Doe,Jane\rA\rB", which gives last name
        // "Doe", first name "Jane", type "A" and sub-type "B".
        string[] names = (row["Name"].ToString()).Split('\r');
        string[] firstLastNames = names[0].Split(',');
        newRow["Pt. Last Name"] = firstLastNames[0];
        if (firstLastNames.Length > 1)
        {
          newRow["Pt. First Name"] = firstLastNames[1];
        }
        else
        {
          newRow["Pt. First Name"] = "";
        }
        // A name that is only a comma, perhaps padded with spaces, leaves no last name, so any
        // spaces the split kept are cleared.
        if (names[0].Trim() == ",")
        {
          newRow["Pt. Last Name"] = "";
        }

        if (names.Length > 1)
        {
          // When the UseREACTPatientInitials parameter is true, which is its default, only the
          // first character of the type line is kept; an empty type line gives an empty cell.
          if (bool.Parse(SiteParameters.GetSiteParameterValue(0, "UseREACTPatientInitials", "true")[0]))
          {
            if (names[1].Length > 0)
            {
              newRow["Pt. Type"] = names[1].Substring(0, 1);
            }
            else
            {
              newRow["Pt. Type"] = "";
            }
          }
          else
          {
            newRow["Pt. Type"] = names[1];
          }
        }
        if (names.Length > 2)
        {
          newRow["Pt. Sub-type"] = names[2];
        }

        newRow["Diagnosis"] = row["diagnosis"];

        // Transport holds the transport on its first line and the team on an optional second line;
        // with no second line the team cell stays null.
        string[] transportValues = row["transport"].ToString().Split('\r');
        newRow["Transport"] = transportValues[0];

        if (transportValues.Length > 1)
        {
          newRow["Transport Team"] = transportValues[1];
        }

        newRow["Issues"] = row["issues"];
        myExcelData.Rows.Add(newRow);
      }
    }

    /// <summary>
    /// Adjusts the View Table information according to the filter rules specified.
    /// </summary>
    private void ProcessAgainstRules(DataTable data)
    {
      // Test if we have anything in data table
      if (data == null)
      {
        return;
      }

      if (data.Rows.Count == 0)
      {
        return;
      }

      // Walking backwards means RemoveAt never shifts a row that is still waiting to be checked.
      for (int i = data.Rows.Count - 1; i >= 0; --i)
      {
        var dr = data.Rows[i];

        // Group 1
        if (!DataFilterUtility.MatchFound(dr["patientAcceptance"].ToString().Trim(), likePatientAcceptance, true))
        {
          // Remove the rows
          data.Rows.RemoveAt(i);
          // Without this, the not-like test would read the removed row, and a second RemoveAt(i)
          // would drop the next row, which was already kept.
          continue; // skip to next dr in data.Rows
        }
        // A row that passes the like test is still removed when its trimmed acceptance matches any
        // not-like pattern.
        if (DataFilterUtility.MatchFound(dr["patientAcceptance"].ToString().Trim(), notLikePatientAcceptance, false))
        {
          // Remove the rows
          data.Rows.RemoveAt(i);
        }
      }
    }
    #endregion

    /// <summary>
    /// Opens the filter dialog with the current patterns and four empty lists for the groups this
    /// report does not use; the patterns change only when the user clicks OK.
    /// </summary>
    public void EditFilters()
    {
      using (var dlg = new SearchFilterDialog(
                                               formFilterName,
                                               filterTitles,
                                               likePatientAcceptance,
                                               notLikePatientAcceptance,
                                               new List<string>(),
                                               new List<string>(),
                                               new List<string>(),
                                               new List<string>(),
                                               displayFont))
      {
        if (dlg.ShowDialog() == DialogResult.OK)
        {
          this.likePatientAcceptance = DataFilterUtility.StringToList(dlg.group1Like);
          this.notLikePatientAcceptance = DataFilterUtility.StringToList(dlg.group1NotLike);
        }
      }
    }

    /// <summary>
    /// Produces a label such as "Calls With IFT Data: MyFilter, Search Calls Requiring Review";
    /// when no filter is selected the text after the colon is empty.
    /// </summary>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();

      sb.Append(this.friendlyFormName);

      sb.Append(string.Format(": {0}", this.selectedFormFilter));

      if (this.boolFilterChecked)
      {
        sb.Append(string.Format(", {0}", this.boolFilterName));
      }

      return sb.ToString();
    }
  }
}
