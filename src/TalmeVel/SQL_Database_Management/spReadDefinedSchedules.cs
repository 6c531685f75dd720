/*
 * Installs version 1.2 of a procedure that lists ScheduledCalls rows with their pickup,
 * destination, schedule, weekday and patient columns. Execute prepares, fills the routines table
 * and installs only when CheckForUpdate returns false. InstallRoutine sets the version after
 * running the script.
 */
using System.Linq;

using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    internal class spReadDefinedSchedules : SqlDbMgmt
    {
        private string entityName = "ReadDefinedSchedules";
        private string entityType = "Procedure";

        public spReadDefinedSchedules() { }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
            if (!CheckForUpdate(entityType, entityName, 1, 2))
            {
                InstallRoutine(1, 2);
            }
        }

        /// <summary>
        /// Runs only the preparation steps; no script is built or run here.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string genMethod = GetGenerateMethod(entityType, entityName);

            // The query has no WHERE clause, so @fdNum filters nothing and is echoed back as a
            // constant fdNum column on every row: calling with 12 gives fdNum = 12 on all
            // schedules.
            string s = genMethod + " " + entityType + " [dbo].[" + entityName + "]\n" +
                    @"	@fdNum as int
				as
				begin
					select 
						idx, 
						LocationOrName, 
						StreetAddress, 
						AptSuite, 
						City,
						State,
						Zip,
						Phone,
						Notation,
						ToLocationOrName, 
						ToStreetAddress, 
						ToAptSuite, 
						ToCity,
						ToState,
						ToZip,
						ToPhone,
						ToNotation,
						StartDate, 
						EndDate, 
						TimeOfDay, 
						runOnce, 
						Sun, 
						Mon, 
						Tue, 
						Wed, 
						Thu, 
						Fri, 
						Sat, 
						Reason,
						PatientFirstName,
						PatientMI,
						PatientLastName,
						PatientAddress,
						PatientCity,
						PatientState,
						PatientZip,
						PatientDOB,
						PatientPhone,
						@fdNum as 'fdNum',
						WillCall,
						DispatchLocation
					from ScheduledCalls
				end ";

            ExecuteNonQuery(s, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
