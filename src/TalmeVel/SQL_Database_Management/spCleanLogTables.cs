/*
 * Installs the CleanLogTables procedure, which trims three log tables to the last week. Execute
 * prepares the connection, fills the routines table and runs InstallRoutine only when
 * CheckForUpdate for version 1.1 returns false. InstallRoutine then records the version.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spCleanLogTables : SqlDbMgmt
    {
        private string entityName = "CleanLogTables";
        private string entityType = "Procedure";

        public spCleanLogTables() : base()
        {
        }

        public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
        {
            this.Prepare(conn, false);
            this.FillRoutinesTable(true);

            if (this.CheckForUpdate(entityType, entityName, 1, 1) == false)
            {
                InstallRoutine(1, 1);
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            this.Prepare(conn, false);
            this.FillRoutinesTable(true);
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string drop = GetGenerateMethod(entityType, entityName);
            // The cutoff is seven days before the server's current time. For example, run at noon
            // on the 10th, rows stamped before noon on the 3rd are removed. All three deletes
            // share one transaction.
            string content = drop + " " + entityType + " [dbo].[" + entityName + @"]
				as
				begin
					declare @minTime DateTime
					select @minTime = DATEADD(d, -7, GETDATE())

					begin transaction
					DELETE FROM ActivityLogs WHERE timestamp < @minTime
					DELETE FROM UserIssues WHERE timestamp < @minTime
					DELETE FROM Activity_Notifications WHERE timestamp < @minTime
					commit
				end ";

            this.ExecuteNonQuery(content, "InstallRoutine");
            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
