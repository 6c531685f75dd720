/*
 * Installs a procedure that deletes one crew assignment, on the primary connection only. Execute
 * prepares the connection and routines table and calls InstallRoutine when CheckForUpdate for
 * version 1.3 returns false.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spDeleteCrewAssignmentEntryByIndex : SqlDbMgmt
    {
        /// <summary>
        /// The procedure is created and versioned under this string, which ends in Idx, not under
        /// the class name.
        /// </summary>
        private string entityName = "DeleteCrewAssignmentEntryByIdx";
        private string entityType = "Procedure";

        public spDeleteCrewAssignmentEntryByIndex() : base()
        {
        }

        public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
        {
            // Non-primary connections return without preparing or installing.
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
            // Deletes one CrewAssignments row by idx and logs update type 10, the type
            // ClearCrewAssignments also uses. The log row is added even when no assignment
            // matched.
            string content = drop + " " + entityType + " [dbo].[" + entityName + @"]
					@idx as int,
					@computer nvarchar(255)
				as
				begin
					begin transaction
					delete from CrewAssignments where idx = @idx
					insert into UpdateInformation(UpdateType, Computer, Description) values (10, @computer, 'Deleted specific crew record.')
					commit
				end ";

            this.ExecuteNonQuery(content, "InstallRoutine");
            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
