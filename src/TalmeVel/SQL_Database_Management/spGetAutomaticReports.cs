/*
 * Installs the GetAutomaticReports procedure at version 1.0, only on the primary database, when
 * CheckForUpdate finds that version not recorded. InstallRoutine runs the script and records the
 * version through SetVersionInfo.
 */
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
  internal class spGetAutomaticReports : SqlDbMgmt
  {
    private string entityName = "GetAutomaticReports";
    private string entityType = "Procedure";

    public spGetAutomaticReports()
    { }

    public override void Execute(SqlConnection conn, bool isPrimary)
    {
      if (isPrimary)
      {
        Prepare(conn, false);

        FillRoutinesTable(true);

        if (!CheckForUpdate(entityType, entityName, 1, 0))
          InstallRoutine(1, 0);
      }
    }

    /// <summary>
    /// Any change version is ignored, and nothing is installed.
    /// </summary>
    public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
    {}

    private void InstallRoutine(int majorVersion, int minorVersion)
    {
      string generateText = GetGenerateMethod(entityType, entityName);

      // The procedure returns every AutomaticReports row and column, with no filter and no order.
      string install = generateText + @" " + entityType + @" [dbo].[" + entityName + @"]
				as
				begin
					select * from AutomaticReports
				end ";

      ExecuteNonQuery(install, @"InstallRoutine");

      SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
    }
  }  //  spGetAutomaticReports
}    //  namespace TalmeVel.SQL_Database_Management
