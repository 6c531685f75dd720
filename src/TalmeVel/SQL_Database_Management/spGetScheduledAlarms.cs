/*
 * Keeps the GetScheduledAlarms stored procedure at version 1.4. The procedure returns scheduled
 * run alarms due at or before a given time. Execute installs it when CheckForUpdate returns false.
 * The changeNumber overload only prepares the connection and refills the routines table.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spGetScheduledAlarms : SqlDbMgmt
    {
        private string entityName = "GetScheduledAlarms";
        private string entityType = "Procedure";

        public spGetScheduledAlarms() { }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);

            /* check version */
            if (!CheckForUpdate(entityType, entityName, 1, 4)) { InstallRoutine(1, 4); }
        }

        /*
         * This should only be called for Secondary databases that
         * may be getting updated after the primary has been upgraded. 
         */
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            /* don't want a DROP generated here */
            string sql = GetGenerateMethod(this.entityType, this.entityName);

            // @fdNum and the trimmed @fdAcronym are copied into every row as the fdNum and
            // fdAcronym columns. The filter has only an upper bound on alarmTime and does not test
            // closed. Passing the current time as @end therefore returns every earlier alarm,
            // closed or not, with closed returned as a column.
            sql += @" " + entityType + " [dbo].[" + entityName + @"]
					@fdNum as int,
					@fdAcronym as nvarchar(200),
					@end as DateTime
				as
				begin
					select @fdAcronym = LTRIM(RTRIM(@fdAcronym))
					select idx, refRecord, @fdAcronym as 'fdAcronym', closed, alarmtime, patientName, 
					PatientFirstName,
					PatientMI,
					PatientLastName,
					PatientAddress,
					PatientCity,
					PatientState,
					PatientZip,
					PatientDOB,
					PatientPhone,
					displaySource, displayDest, displayReason, 
						sLoc, sAddress, sApt, sCity, sState, sZip, sPhone, @fdNum as 'fdNum', Notation, ToNotation,
						eLoc, eAddress, eApt, eCity, eState, eZip, ePhone,
					DispatchLocation
					from ScheduledRunAlarms
					where alarmTime <= @end
				end ";

            this.ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
        }

    }
}
