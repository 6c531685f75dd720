/*
 * Keeps a SQL Server stored procedure, CheckRunNumberFree, at version 1.0. Execute prepares the
 * connection and fills the routines table, then asks CheckForUpdate about that version. When
 * CheckForUpdate returns false, InstallRoutine sends the procedure text and records the version.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spCheckRunNumberFree : SqlDbMgmt
    {
        private string entityName = "CheckRunNumberFree";
        private string entityType = "Procedure";

        public spCheckRunNumberFree() : base()
        {
        }

        public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
        {
            this.Prepare(conn, false);
            this.FillRoutinesTable(true);

            // The 1, 0 pair checked here is the same pair that InstallRoutine records.
            if (this.CheckForUpdate(entityType, entityName, 1, 0) == false)
            {
                InstallRoutine(1, 0);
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
            // Trims spaces from both ends of @runNumber, then returns one row holding the count of
            // Activity rows that match by LIKE. A count of 0 means no run carries that number.
            string content = drop + " " + entityType + " [dbo].[" + entityName + @"]
					@runNumber as nvarchar(50)
				as
				begin
					select @runNumber = LTRIM(RTRIM(@runNumber))
					select count(*) from Activity where runNumber like @runNumber
				end ";

            this.ExecuteNonQuery(content, "InstallRoutine");
            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
