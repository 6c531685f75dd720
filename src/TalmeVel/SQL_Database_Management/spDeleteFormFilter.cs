/*
 * Installs the DeleteFormFilter procedure at version 1.1 on any database, since Execute does not
 * check isPrimary. It installs only when CheckForUpdate finds that version not recorded, and
 * SetVersionInfo then records it.
 */
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
  internal class spDeleteFormFilter : SqlDbMgmt
  {
    private string entityName = "DeleteFormFilter";
    private string entityType = "Procedure";

    public spDeleteFormFilter()
    { }

    public override void Execute(SqlConnection conn, bool isPrimary)
    {
      Prepare(conn, false);

      FillRoutinesTable(true);

      if (!CheckForUpdate(entityType, entityName, 1, 1))
        InstallRoutine(1, 1);
    }

    /// <summary>
    /// With a change version it only calls Prepare and FillRoutinesTable; nothing is installed.
    /// </summary>
    public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
    {
      Prepare(conn, false);

      FillRoutinesTable(true);
    }

    private void InstallRoutine(int majorVersion, int minorVersion)
    {
      string generateText = GetGenerateMethod(entityType, entityName);

      // Removes the ReportSearchFilters row with the given idx inside a transaction; an unknown
      // idx deletes nothing.
      string install = generateText + @" " + entityType + @" [dbo].[" + entityName + @"]
					@idx int
				as
				begin
					begin transaction
					delete from ReportSearchFilters where idx = @idx
					commit
				end ";
      ExecuteNonQuery(install, @"InstallRoutine");

      SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
    }
  }  //  spDeleteFormFilter
}   //  namespace TalmeVel.SQL_Database_Management
