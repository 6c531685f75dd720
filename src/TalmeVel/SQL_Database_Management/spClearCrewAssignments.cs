/*
 * Installs the ClearCrewAssignments procedure, but only on the primary connection. There, Execute
 * prepares the connection and routines table and calls InstallRoutine when CheckForUpdate for
 * version 1.3 returns false.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spClearCrewAssignments : SqlDbMgmt
    {
        private string entityName = "ClearCrewAssignments";
        private string entityType = "Procedure";

        public spClearCrewAssignments() : base()
        {
        }

        public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
        {
            // On a non-primary connection the method returns without preparing, checking or
            // installing anything.
            if (isPrimary == true)
            {
                this.Prepare(conn, false);
                this.FillRoutinesTable(true);

                if (this.CheckForUpdate(entityType, entityName, 1, 3) == false)
                {
                    InstallRoutine(1, 3);
                }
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
            // In one transaction, empties CrewAssignments entirely and logs an UpdateInformation
            // row of type 10 that names @computer.
            string content = drop + " " + entityType + " [dbo].[" + entityName + @"]
					@computer nvarchar(255)
				as
				begin
					begin transaction
					delete from CrewAssignments
					insert into UpdateInformation(UpdateType, Computer, Description) values (10, @computer, 'Erased crew list')
					commit
				end ";

            this.ExecuteNonQuery(content, "InstallRoutine");
            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
