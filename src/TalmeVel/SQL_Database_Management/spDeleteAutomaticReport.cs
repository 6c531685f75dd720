/*
 * Installs the DeleteAutomaticReport procedure at version 1.1, only on the primary database, when
 * CheckForUpdate finds that version not recorded. InstallRoutine runs the script, then records the
 * version with SetVersionInfo.
 */
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
  internal class spDeleteAutomaticReport : SqlDbMgmt
  {
    private string entityName = "DeleteAutomaticReport";
    private string entityType = "Procedure";

    public spDeleteAutomaticReport()
    { }

    public override void Execute(SqlConnection conn, bool isPrimary)
    {
      if (isPrimary)
      {
        Prepare(conn, false);

        FillRoutinesTable(true);

        if (!CheckForUpdate(entityType, entityName, 1, 1))
          InstallRoutine(1, 1);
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

      // Deletes the AutomaticReports row with the given idx inside a transaction; an unknown idx
      // deletes nothing.
      string install = generateText + @" " + entityType + @" [dbo].[" + entityName + @"]
					@idx int
				as
				begin
					begin transaction
					delete from AutomaticReports where idx = @idx
					commit
				end ";

      ExecuteNonQuery(install, @"InstallRoutine");

      SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
    }
  }  //  spDeleteAutomaticReport
}    //  namespace TalmeVel.SQL_Database_Management
