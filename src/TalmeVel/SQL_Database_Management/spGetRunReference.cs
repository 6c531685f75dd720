/*
 * Keeps the GetRunReference stored procedure at version 1.4. The procedure returns one Activity
 * row, looked up by its idx, as an 11-column run reference. The first Execute overload checks the
 * version and installs when CheckForUpdate returns false. The changeNumber overload only prepares
 * the connection and refills the routines table, without checking or installing.
 */
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spGetRunReference : SqlDbMgmt
    {
        private string entityName = "GetRunReference";
        private string entityType = "Procedure";

        public spGetRunReference() { }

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

            // The inner join to ActivityTypes supplies RunType from Abbr. An @idx with no Activity
            // row, or an Activity whose ActivityType has no matching ActivityTypes row, yields an
            // empty result set that still has the same columns.
            sql += @" " + entityType + " [dbo].[" + entityName + @"]
					@idx int
				AS
				BEGIN
					declare @resSet table
					(
						EventID integer,
						callDate datetime,
						LocationName nvarchar(255),
						Address nvarchar(200),
						RunType nvarchar(50),
						RunNumber nvarchar(50),
						MasterCatalog int,
						MasterIdx int,
						IncidentClosed bit,
						DispatchLocation int,
                        DispatchTime datetime
					)
					insert into @resSet (EventID, callDate, LocationName, Address, RunType, RunNumber, MasterCatalog, MasterIdx, IncidentClosed, DispatchLocation, DispatchTime)
					select
						a.idx as EventID, 
						ActivityAlarmTime as 'callDate', 
						LocationName,
						ActivityAddress as 'Address',
						b.Abbr as 'RunType',
						RunNumber,
						a.MasterCatalog,
						a.MasterIdx,
						a.IncidentClosed,
						a.DispatchLocation,
                        a.DispatchTime
					from Activity a join ActivityTypes b on a.ActivityType = b.idx
					where a.idx = @idx
	
					select * from @resSet
				END
				 ";

            this.ExecuteNonQuery(sql, "InstallRoutine");

            // Runs only after ExecuteNonQuery returns, so the stored version follows the text just
            // installed. The pair recorded here must match the one checked in Execute.
            SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
        }

    }
}
