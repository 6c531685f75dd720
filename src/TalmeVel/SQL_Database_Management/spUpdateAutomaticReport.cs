/*
 * Installs UpdateAutomaticReport, a procedure that overwrites the report name, department, filter,
 * checkbox flag and creator of one AutomaticReports row by idx. Only a primary connection installs
 * it, at version 1.2, when CheckForUpdate returns false.
 */
using System.Data.SqlClient;
using System.Windows.Forms;

namespace TalmeVel.SQL_Database_Management
{
    class spUpdateAutomaticReport : SqlDbMgmt
    {
        private string entityName = "UpdateAutomaticReport";
        private string entityType = "Procedure";
        public spUpdateAutomaticReport()
        {
        }
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            // Non-primary connections skip the whole step, including Prepare.
            if (isPrimary)
            {
                Prepare(conn, false);
                FillRoutinesTable(true);
                if (!CheckForUpdate(entityType, entityName, 1, 2))
                {
                    InstallRoutine(1, 2);
                }
            }
        }
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
        }
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string command = GetGenerateMethod(entityType, entityName);
            command += " " + entityType + " [dbo].[" + entityName + "]";
            // The defaults of NULL mean a caller that omits @deptNum, @filterName or
            // @optionChecked writes NULL into those columns rather than keeping their old values.
            // An idx with no row updates nothing, and the transaction still commits.
            command += @"
					@idx int,
					@reportName nvarchar(200),
					@deptNum int = null,
					@filterName nvarchar(200) = null,
					@optionChecked bit = null,
					@creator varchar(150)
				as
				begin
					begin transaction
					update AutomaticReports
						set formTypeName = @reportName,
							fdNum = @deptNum,
							selectedFilter = @filterName,
							boolFilterChecked = @optionChecked,
							Creator = @creator
						where
							idx = @idx
					commit
				end ";
            ExecuteNonQuery(command, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
