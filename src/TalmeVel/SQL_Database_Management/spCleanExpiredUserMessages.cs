/*
 * Installs the CleanExpiredUserMessages procedure. Execute prepares the connection and routines
 * table, then asks CheckForUpdate about version 1.1. If it returns false, InstallRoutine sends the
 * body and calls SetVersionInfo with the same pair.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spCleanExpiredUserMessages : SqlDbMgmt
    {
        private string entityName = "CleanExpiredUserMessages";
        private string entityType = "Procedure";

        public spCleanExpiredUserMessages() : base()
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

        /// <summary>
        /// This overload only prepares the connection and fills the routines table; it never checks
        /// or installs the procedure.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            this.Prepare(conn, false);
            this.FillRoutinesTable(true);
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string drop = GetGenerateMethod(entityType, entityName);
            // In one transaction, deletes every DeveloperComms row that is either marked processed
            // or has an Expiration earlier than the server's current time.
            string content = drop + " " + entityType + " [dbo].[" + entityName + @"]
				as
				begin
					begin transaction
					delete from DeveloperComms where (processed = 1) or (Expiration < GetDate())
					commit
				end ";

            this.ExecuteNonQuery(content, "InstallRoutine");
            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
