/*
 * Installs the AddAutomaticReport stored procedure at version 1.2, and only on the primary
 * database. Execute asks CheckForUpdate whether that version is already recorded; if it is not,
 * InstallRoutine runs the script and then records 1.2 through SetVersionInfo.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
  internal class spAddAutomaticReport : SqlDbMgmt
  {
    private string entityName = "AddAutomaticReport";
    private string entityType = "Procedure";

    public spAddAutomaticReport()
    { }

    public override void Execute(SqlConnection conn, bool isPrimary)
    {
      if (isPrimary)
      {
        Prepare(conn, false);

        FillRoutinesTable(true);

        if (!CheckForUpdate(entityType, entityName, 1, 2))
          InstallRoutine(1, 2);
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

      // Inserts one AutomaticReports row inside a transaction. Department, filter and option
      // default to null when the caller omits them.
      string install = generateText + @" " + entityType + @" [dbo].[" + entityName + @"]
					@reportName nvarchar(200),
					@deptNum int = null,
					@filterName nvarchar(200) = null,
					@optionChecked bit = null,
					@creator varchar(150)
				as
				begin
					begin transaction
					insert into AutomaticReports (formTypeName, fdNum, selectedFilter, boolFilterChecked, Creator)
						values(@reportName, @deptNum, @filterName, @optionChecked, @creator)
					commit
				end ";

      ExecuteNonQuery(install, @"InstallRoutine");

      SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
    }
  }  //  spAddAutomaticReport
}    //  namespace TalmeVel.SQL_Database_Management
