/*
 * Keeps the GetRunReferences stored procedure at version 1.5. The procedure lists recent runs that
 * have no master link. Execute installs it when CheckForUpdate returns false, and SetVersionInfo
 * records 1.5 after the statement runs. The changeNumber overload only prepares the connection and
 * refills the routines table.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spGetRunReferences : SqlDbMgmt
    {
        private string entityName = "GetRunReferences";
        private string entityType = "Procedure";

        public spGetRunReferences() { }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);

            /* check version */
            if (!CheckForUpdate(entityType, entityName, 1, 5)) { InstallRoutine(1, 5); }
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

            // @oldestDate is the current time minus @maxAge days, so the defaults keep runs whose
            // alarm time falls within the last 30 days. Only rows whose MasterCatalog and
            // MasterIdx are both null qualify. top(@maxItems) takes the newest rows by alarm time,
            // with ties going to the higher idx. The final select then re-sorts them oldest first.
            // For example, with 25 qualifying runs and the default of 10, the ten latest come back
            // in ascending callDate, EventID order.
            sql += @" " + entityType + " [dbo].[" + entityName + @"]
					@startDate dateTime,
					@maxItems int = 10,
					@maxAge int = 30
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
						DispatchTime DateTime
					)
					--delete from @resSet where idx > @maxItems
					declare @oldestDate datetime
					select @oldestDate = dateadd(d, -@maxAge, getdate())

					insert into @resSet (EventID, callDate, LocationName, Address, RunType, RunNumber, MasterCatalog, MasterIdx, IncidentClosed, DispatchLocation, DispatchTime)
						select top(@maxItems) 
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
					where ActivityAlarmTime >= @oldestDate and MasterCatalog is null and MasterIdx is null
					order by ActivityAlarmTime desc, a.idx desc
	
					select * from @resSet order by callDate, EventID
				END
				 ";

            this.ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
        }

    }
}
