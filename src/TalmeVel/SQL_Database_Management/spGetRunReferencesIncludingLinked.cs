/*
 * Keeps the GetRunReferencesIncludingLinked stored procedure at version 1.1. Unlike
 * GetRunReferences, it lists recent runs whether or not they have a master link, and it returns
 * fewer columns. Execute installs it when CheckForUpdate returns false and then records the
 * version. The changeNumber overload only prepares the connection and refills the routines table.
 */
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spGetRunReferencesIncludingLinked : SqlDbMgmt
    {
        private string entityName = "GetRunReferencesIncludingLinked";
        private string entityType = "Procedure";

        public spGetRunReferencesIncludingLinked() { }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);

            /* check version */
            if (!CheckForUpdate(entityType, entityName, 1, 1)) { InstallRoutine(1, 1); }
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

            // The left outer join keeps Activity rows that have no matching ActivityTypes entry,
            // and NewRunNumber is always filled with an empty string. The final select * returns
            // columns in the table variable's declared order (RunNumber, NewRunNumber, EventID,
            // callDate, Address), not in the insert list's order. Readers that use column
            // positions therefore depend on the declaration. The newest @maxItems runs within
            // @maxAge days are taken, then returned oldest first.
            sql += @" " + entityType + " [dbo].[" + entityName + @"]
					@startDate dateTime,
					@maxItems int = 10,
					@maxAge int = 30
				AS
				BEGIN
					declare @resSet table
					(
						RunNumber nvarchar(50),
						NewRunNumber nvarchar(50),
						EventID integer,
						callDate datetime,
						Address nvarchar(200)
					)
					--delete from @resSet where idx > @maxItems
					declare @oldestDate datetime
					select @oldestDate = dateadd(d, -@maxAge, getdate())

					insert into @resSet (EventID, callDate, Address, RunNumber, NewRunNumber)
						select top(@maxItems) 
						a.idx as EventID, 
						ActivityAlarmTime as 'callDate', 
						ActivityAddress as 'Address',
						RunNumber,
						''
					from Activity a left outer join ActivityTypes b on a.ActivityType = b.idx
					where ActivityAlarmTime >= @oldestDate
					order by ActivityAlarmTime desc, a.idx desc
	
					select * from @resSet order by callDate, EventID
				END
				 ";

            this.ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
        }

    }
}
