/*
 * Brings one or more SQL Server databases up to this build's version by running an ordered list of
 * steps against each one, with one worker thread per database, while the calling thread keeps the
 * Windows Forms UI responsive. PrepStaticItems builds the shared static step list: four fixed
 * steps, then the steps read from an embedded resource, then a final version write. It must run
 * before ExecuteUpdater. Each worker walks the list through ExecuteValidationStep and
 * ShowWorkItem, keeps its position, connection and flags in its own SqlUpdaterThreadData, and
 * reports progress through EventDispatcher splash-screen events.
 */
using System;
using System.IO;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;
using WELRITRO.BL.Data.SqlData;
using WELRITRO.Common;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace TalmeVel
{
  public class SQLUpdater
  {
    /// <summary>
    /// Sets the shared debug flag and replaces the static step list. The order matters:
    /// ShowWorkItem picks steps 0 (open) and 1 (retry) by index and the rest by exact description.
    /// Compare Version must come before the resource steps so that a database that is already
    /// current can skip them along with the final write.
    /// </summary>
    public static void PrepStaticItems(bool wantDebug)
    {
      SQLUpdater.wantDebug = wantDebug;

      workItems = new List<SqlWorkItems>();
      workItems.Add(new SqlWorkItems("Open Database"));
      workItems.Add(new SqlWorkItems("Retry Open Database"));
      workItems.Add(new SqlWorkItems("Validate WELRITRO Database"));
      workItems.Add(new SqlWorkItems("Compare Version"));

      BuildUpWork(workItems);

      // Last step. It writes the new version only if no earlier step set stepFailed.
      workItems.Add(new SqlWorkItems("Update Version Information"));
    }

    public static void ClearWorkItemsList()
    {
      if (workItems != null)
        workItems.Clear();
    }

    /// <summary>
    /// Shared by every SQLUpdater instance and every worker thread; the workers only read it.
    /// </summary>
    private static List<SqlWorkItems> workItems;
    /// <summary>
    /// Guards the Finished flags so that only the last worker to finish sees every element
    /// finished.
    /// </summary>
    private object lockObject = new object();
    /// <summary>
    /// One element per database, carrying that worker's connection, step index and result flags.
    /// </summary>
    private List<SqlUpdaterThreadData> updateElements;
    public static bool wantDebug = false;
    private bool updatesDone = false;

    #region Initializers
    private SQLUpdater()
    {
    }

    public SQLUpdater(List<SqlUpdaterThreadData> systemsToUpdate) : this()
    {
      updateElements = systemsToUpdate;
    }

    /// <summary>
    /// Reads the embedded step list line by line until ReadLine returns null or an IOException
    /// occurs. Each line is split on commas. Two fields give a description and a step type name;
    /// three fields also add a change version. Lines with any other field count are dropped. For
    /// example, 'Add report, spAddAutomaticReport' becomes a step later created as
    /// TalmeVel.SQL_Database_Management.spAddAutomaticReport.
    /// </summary>
    static void BuildUpWork(List<SqlWorkItems> workItems)
    {
      StreamReader sr = new StreamReader(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("WELRITRO.BL.Data.SqlData.SqlUpdaterElements.txt"));
      bool wantExit = false;
      do
      {
        try
        {
          string line = sr.ReadLine();
          if (!string.IsNullOrEmpty(line))
          {
            line = line.Trim();
            // Trimming first lets an indented // line count as a comment, and a whitespace-only
            // line becomes empty here and is skipped.
            if (string.IsNullOrEmpty(line) || line.StartsWith("//"))
              continue;

            string[] item = line.Trim().Split(',');

            // Only the type field is trimmed and prefixed. The description in item[0] keeps its
            // spaces, which matters because ShowWorkItem compares descriptions exactly.
            if (item.Length > 1 && !item[1].Trim().StartsWith("SQL_Database_Management."))
              item[1] = "SQL_Database_Management." + item[1].Trim();

            if (item.Length == 2)
              workItems.Add(new SqlWorkItems(item[0], item[1]));
            else if (item.Length == 3)
            {
              // A three-field line whose type starts with sp shows this message but is still added
              // with its version.
              if (item[1].StartsWith("SQL_Database_Management.sp"))
                TopMostMessageBox.Show("Error: calling (" + item[0] + ") with Version case." + Environment.NewLine + "Please contact WELRITRO, Inc.");
              workItems.Add(new SqlWorkItems(item[0], item[1], item[2]));
            }
          }
          else if (line == null)
            wantExit = true;
        }
        catch (IOException)
        {
          // A read error keeps the lines already added and ends the list there.
          wantExit = true;
        }
      } while (!wantExit);
    }
    #endregion Initializers

    #region public_methods
    /// <summary>
    /// Starts one thread per database, each running StatusThread with its own element. It then
    /// sends the element list and step count to the splash screen and pumps UI messages every 10 ms
    /// until updatesDone is set. At least one element is needed, because only a finishing worker
    /// sets updatesDone.
    /// </summary>
    public void ExecuteUpdater()
    {
      for (int ndx = 0; ndx < updateElements.Count; ndx++)
      {
        updateElements[ndx].textBoxPrefix = string.Format("{0}/{1} ", updateElements[ndx].serverName, updateElements[ndx].serverCatalog);

        Thread updaterThread = new Thread(StatusThread);
        updaterThread.Name = "SQL Updater Thread" + ndx.ToString();
        updaterThread.Start(updateElements[ndx]);
      }

      var items = updateElements.ToList();

      EventDispatcher.TriggerSplashScreenUpdaterEvent(this, new SplashScreenUpdaterEventArgs(items, workItems.Count));

      while (!updatesDone)
      {
        Application.DoEvents();
        Thread.Sleep(10);
      }
    }
    #endregion public_methods

    #region private_members
    /// <summary>
    /// Runs one step per pass, pausing 250 ms between steps, until ExecuteValidationStep reports
    /// the end of the list. It then closes this database's connection and tells the splash screen
    /// the item is done. Finished is set and checked under lockObject, so when workers end together
    /// only the later one sees every element finished and sets updatesDone.
    /// </summary>
    private void StatusThread(object dataObject)
    {
      SqlUpdaterThreadData tData = dataObject as SqlUpdaterThreadData;
      bool updateFinished = false;

      while (!updateFinished)
      {
        updateFinished = ExecuteValidationStep(tData);
        if (!updateFinished)
        {
          Thread.Sleep(250);
        }
      }

      CloseDatabase(tData);
      EventDispatcher.TriggerSplashScreenUpdaterEvent(this, new SplashScreenUpdaterEventArgs(tData.itemNumber));
      lock (lockObject)
      {
        tData.Finished = true;
        foreach (var item in updateElements)
          if (item.Finished == false)
            return;
      }

      updatesDone = true;
    }

    /// <summary>
    /// Stores the new connection on the element. On failure it shows the error only in debug mode
    /// and rethrows, so the caller decides whether to retry or give up.
    /// </summary>
    private void OpenDatabase(SqlUpdaterThreadData tData)
    {
      try
      {
        tData.conn = new SqlConnection(CreateConnectionString(tData));
        tData.conn.Open();
      }
      catch (Exception e)
      {
        if (wantDebug)
          TopMostMessageBox.Show("Failed opening database for updater." + Environment.NewLine + e.Message);
        throw;  //go ahead and rethrow to get back to calling function
      }
    }

    private void CloseDatabase(SqlUpdaterThreadData tData)
    {
      if (tData.conn != null)
        tData.conn.Close();
    }

    /// <summary>
    /// Returns true only when the metadata query succeeds; a SqlException, such as one for a
    /// missing table, gives false.
    /// </summary>
    private bool VerifyTELVILIODatabase(SqlUpdaterThreadData tData)
    {
      bool returnValue = false;
      // FMTONLY returns only column metadata, so this checks that the TELVILIOQualifier table
      // exists without reading any rows.
      using (SqlCommand cmd = new SqlCommand("SET FMTONLY ON; SELECT * FROM TELVILIOQualifier; SET FMTONLY OFF;", tData.conn))
      {
        try
        {
          using (DataTable info = new DataTable())
          {
            cmd.CommandTimeout = 60;
            cmd.CommandType = CommandType.Text;

            info.Load(cmd.ExecuteReader());
            returnValue = true;
          }
        }
        catch (SqlException e)
        {
          if (wantDebug)
            TopMostMessageBox.Show("Failed reading licensing database." + Environment.NewLine + e.Message);
          return returnValue;
        }
      }
      return returnValue;
    }

    /// <summary>
    /// Chooses credentials by userID. Any value other than group (compared after ToLower) uses that
    /// user with the password SqlPasswordManager returns for it. For group, a stored user and
    /// password pair is used when exactly two values come back; otherwise the string falls back to
    /// integrated security.
    /// </summary>
    private string CreateConnectionString(SqlUpdaterThreadData tData)
    {
      string result = "";

      if (tData.userID.ToLower() != "group")
      {
        string pWord = new SqlPasswordManager().GetSchemaPassword(tData.serverName, tData.serverCatalog, tData.userID);
        result = "server=" + tData.serverName + ";Initial Catalog=" + tData.serverCatalog + ";Persist Security Info=True;User ID=" + tData.userID + ";Password=" + pWord;
      }
      else
      {
        string[] schemaInfo = new SqlPasswordManager().GetSchemaPassword(tData.serverName, tData.serverCatalog);
        if (schemaInfo != null && schemaInfo.Length == 2)
          result = "server=" + tData.serverName + ";Initial Catalog=" + tData.serverCatalog + ";Persist Security Info=True;User ID=" + schemaInfo[0] + ";Password=" + schemaInfo[1];
        else
          result = "server=" + tData.serverName + ";Initial Catalog=" + tData.serverCatalog + ";Persist Security Info=True;Integrated Security=true";
      }

      return result;
    }

    /// <summary>
    /// Takes ParmValue from the first matching SiteParameters row. No row, or any SystemException,
    /// gives an empty string, and errors are also stored through ErrorLogs. An empty string makes
    /// VersionNewEnough return false, so the database counts as older than this build.
    /// </summary>
    private string GetLastVersion(SqlUpdaterThreadData tData)
    {
      string query = "select * from SiteParameters where ParmName like 'LatestSoftwareVersion'";

      try
      {
        using (SqlCommand command = new SqlCommand(query, tData.conn))
        {
          command.CommandTimeout = 60;
          command.CommandType = CommandType.Text;

          using (SqlDataAdapter adapter = new SqlDataAdapter(command))
          {
            using (DataSet ds = new DataSet())
            {
              adapter.Fill(ds, "SiteParameters");

              if (ds.Tables[0].Rows.Count > 0)
                return ds.Tables[0].Rows[0]["ParmValue"].ToString();
            }
          }
        }
      }
      catch (SystemException e)
      {
        if (wantDebug)
          TopMostMessageBox.Show("Failed reading latest version of dBase." + Environment.NewLine + e.Message);
        new WELRITRO.BL.Data.SqlData.ErrorLogs(DateTime.Now, "SQLUpdater.GetLastversion", e.Message).Store();
      }

      return "";
    }

    /// <summary>
    /// Runs the step at the current index, then advances the index. A step that jumps to
    /// workItems.Count is pushed past the end by the increment, so the worker still stops. With 10
    /// steps, after step 9 the index becomes 10 and true is returned.
    /// </summary>
    private bool ExecuteValidationStep(SqlUpdaterThreadData tData)
    {
      ShowWorkItem(tData);
      tData.workElement++;

      if (tData.workElement >= workItems.Count)
        return true;
      else
        return false;
    }

    /// <summary>
    /// Reports the step text, then does that step's work. Any step not matched by index or
    /// description runs its type if it has one; otherwise nothing beyond the text happens.
    /// </summary>
    private void ShowWorkItem(SqlUpdaterThreadData tData)
    {
      SqlWorkItems currItem = workItems[tData.workElement];

      // ChangeVersion packs major*100+minor, so 1204 shows as v12.4 and 1210 as v12.10.
      if (currItem.ChangeVersion != -1)
      {
        int a = currItem.ChangeVersion % 100;
        int b = currItem.ChangeVersion / 100;

        UpdateTextBoxText(tData, currItem.ItemDescription + " v" + b.ToString() + "." + a.ToString());
      }
      else
        UpdateTextBoxText(tData, currItem.ItemDescription);

      if (tData.workElement == 0)
      {
        try
        {
          OpenDatabase(tData);
        }
        catch (Exception)
        {
          //do nothing
        }
      }
      else if (tData.workElement == 1)
      {
        // Retries only when step 0 left no open connection. A second failure jumps to the end and
        // marks the element as having no database.
        if (tData.conn == null || tData.conn.State != ConnectionState.Open)
        {
          try
          {
            OpenDatabase(tData);
          }
          catch (Exception e)
          {
            if (wantDebug)
              TopMostMessageBox.Show("Failed opening database." + Environment.NewLine + e.Message);
            tData.workElement = workItems.Count;
            tData.noDbaseConnection = true;
          }
        }
      }
      else if (currItem.ItemDescription == "Compare Version")
      {
        // If the database version is at least this build's, all later steps are skipped, including
        // the version write. For example, database 2.4 against build 2.3.9 gives true; database
        // 2.3 against build 2.4 gives false, so the update steps run.
        tData.mostRecentVersionUpdate = GetLastVersion(tData).Trim();
        if (VersionNewEnough(tData.mostRecentVersionUpdate, tData.thisVersion))
        {
          tData.workElement = workItems.Count;

          // Equal versions skip quietly; a newer database sets runningOldSoftware.
          if (tData.mostRecentVersionUpdate != tData.thisVersion)
            tData.runningOldSoftware = true;
        }
      }
      else if (currItem.ItemDescription == "Validate WELRITRO Database")
      {
        // Shows the message, asks the application to exit and ends this worker's list.
        if (!VerifyTELVILIODatabase(tData))
        {
          TopMostMessageBox.Show("You are connecting to a SQLDatabase that has not been configured for WELRITRO Dispatch.\r\n" +
                                 "Please contact your administrator for the proper values to apply to your configuration data.\r\n" +
                                 "Program terminating at this time.");
          Application.Exit();
          tData.workElement = workItems.Count;
          return;
        }
      }
      else if (currItem.ItemDescription == "Update Version Information")
      {
        tData.mostRecentVersionUpdate = GetLastVersion(tData).Trim();

        // Checked again here so the version is written only while the database is still older than
        // this build, and only when no step failed, so the next start runs the steps again.
        if (!tData.stepFailed && !VersionNewEnough(tData.mostRecentVersionUpdate, tData.thisVersion))
        {
          SQL_Database_Management.VersionUpdater vUpdate = new SQL_Database_Management.VersionUpdater(tData.conn, tData.thisVersion, tData.majV, tData.minV);
          vUpdate.Execute();
          tData.updatePerformed = ("WELRITRO Dispatch update on server[" + tData.serverName + "] from version " + tData.mostRecentVersionUpdate + " to " + tData.thisVersion);
        }
      }
      else if (currItem.executionObjectType != null)
      {
        // Only the Type constructor of SqlWorkItems sets this. A notice is shown, then the step is
        // created from its type name and run.
        Type calledObject = currItem.executionObjectType;

        if (calledObject != null)
        {
          TopMostMessageBox.Show("Using a deprecated call for SqlWorkItems[" + calledObject.ToString() + "]");
          SQL_Database_Management.SqlDbMgmt spAction = (SQL_Database_Management.SqlDbMgmt)Activator.CreateInstance(Type.GetType(calledObject.ToString()));
          spAction.Execute(tData.conn, tData.isPrimary);
        }
      }
      else if (!string.IsNullOrEmpty(currItem.ItemTypeString))
      {
        try
        {
          // Type names are resolved under the TalmeVel namespace. A missing type or a failing step
          // shows a message and keeps the version from being written; the rest of the steps still
          // run.
          SQL_Database_Management.SqlDbMgmt spAction = (SQL_Database_Management.SqlDbMgmt)Activator.CreateInstance(Type.GetType("TalmeVel." + currItem.ItemTypeString));

          if (currItem.ChangeVersion == -1)
            spAction.Execute(tData.conn, tData.isPrimary);
          else
            spAction.Execute(tData.conn, tData.isPrimary, currItem.ChangeVersion);
        }
        catch (Exception e)
        {
          Trace.WriteLine(e.Message);
          tData.stepFailed = true;
          TopMostMessageBox.Show("Installer missing reference for " + currItem.ItemTypeString,
                                                          "WELRITRO Dispatch Installer");
        }
      }
    }

    /// <summary>
    /// Returns true when lastVersion, the database's version, equals or is newer than thisVersion,
    /// comparing major, minor and fix in turn. Missing parts count as 0, so 2.4 equals 2.4.0. Parts
    /// beyond the third are ignored, and an empty lastVersion returns false.
    /// </summary>
    private static bool VersionNewEnough(string lastVersion, string thisVersion)
    {
      if (string.IsNullOrEmpty(lastVersion))
        return false;

      string[] lastStrings = lastVersion.Split(new char[] { '.' });
      string[] thisStrings = thisVersion.Split(new char[] { '.' });

      int[] latestSoftware = new int[lastStrings.Length];
      int[] thisSoftware = new int[thisStrings.Length];

      int latestMajor = 0;
      int latestMinor = 0;
      int latestFix = 0;
      int thisMajor = 0;
      int thisMinor = 0;
      int thisFix = 0;

      for (int i = 0; i < lastStrings.Length; i++)
        latestSoftware[i] = int.Parse(lastStrings[i]);

      for (int i = 0; i < thisStrings.Length; i++)
        thisSoftware[i] = int.Parse(thisStrings[i]);

      if (latestSoftware.Length > 0)
        latestMajor = latestSoftware[0];
      if (latestSoftware.Length > 1)
        latestMinor = latestSoftware[1];
      if (latestSoftware.Length > 2)
        latestFix = latestSoftware[2];

      if (thisSoftware.Length > 0)
        thisMajor = thisSoftware[0];
      if (thisSoftware.Length > 1)
        thisMinor = thisSoftware[1];
      if (thisSoftware.Length > 2)
        thisFix = thisSoftware[2];

      if (thisMajor > latestMajor)
        return false;
      else if (thisMajor == latestMajor && thisMinor > latestMinor)
        return false;
      else if (thisMajor == latestMajor && thisMinor == latestMinor && thisFix > latestFix)
        return false;

      return true;
    }

    private void UpdateTextBoxText(SqlUpdaterThreadData tData, string nextLine)
    {
      EventDispatcher.TriggerSplashScreenUpdaterEvent(this, new SplashScreenUpdaterEventArgs(tData.itemNumber, tData.workElement, tData.textBoxPrefix + nextLine));
    }
    #endregion private_members
  }

  #region SqlWorkItems
  /// <summary>
  /// One step of the update list: a description, optionally a step type given as a Type or a name,
  /// and a change version.
  /// </summary>
  public class SqlWorkItems
  {
    public string ItemDescription { get; private set; }
    public string ItemTypeString { get; private set; }
    /// <summary>
    /// -1 means no change version. It is a field so that the constructor can pass it to
    /// int.TryParse as an out argument.
    /// </summary>
    public int ChangeVersion;

    public Type executionObjectType { get; private set; }

    #region Initializers
    private SqlWorkItems() { }

    public SqlWorkItems(string desc)
    {
      ItemDescription = desc;
      ChangeVersion = -1;
    }

    public SqlWorkItems(string desc, Type workItem) : this(desc)
    {
      executionObjectType = workItem;
    }

    public SqlWorkItems(string desc, string typeStr) : this(desc)
    {
      ItemTypeString = typeStr.Trim();
    }

    public SqlWorkItems(string desc, string typeStr, string version) : this(desc)
    {
      ItemTypeString = typeStr.Trim();
      // TryParse sets the field to 0 on failure, so -1 is set again. Surrounding spaces, as in '
      // 1204', still parse.
      if (!int.TryParse(version, out ChangeVersion))
        ChangeVersion = -1;
    }

    #endregion
  }
  #endregion SqlWorkItems

}
