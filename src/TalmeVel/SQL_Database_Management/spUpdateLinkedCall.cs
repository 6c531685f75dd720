/*
 * Installs the UpdateLinkedCall stored procedure, which rewrites the alarm time, activity type,
 * disposition and location of one Activity row and logs the change in UpdateInformation. Execute
 * prepares the connection, fills the routines table, and installs version 1.8 only when
 * CheckForUpdate returns false. The change-number overload only prepares.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spUpdateLinkedCall : SqlDbMgmt
    {
        private string entityName = "UpdateLinkedCall";
        private string entityType = "Procedure";

        public spUpdateLinkedCall() { }

        public override void Execute(SqlConnection conn, Boolean isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
            if (!CheckForUpdate(entityType, entityName, 1, 8))
            {
                InstallRoutine(1, 8);
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }

        void InstallRoutine(int majorVersion, int minorVersion)
        {
            string genMthd = GetGenerateMethod(entityType, entityName);
            // @callType is matched with LIKE against ActivityTypes.Abbr, and when nothing matches,
            // @actType stays NULL and the update writes NULL into ActivityType. The log row is
            // inserted only when the Activity row exists, with UpdateType 2. Its description
            // appends the run number, so a NULL run number makes the whole description NULL under
            // default concatenation settings.
            string sql = genMthd + " " + entityType + " [dbo].[" + entityName + @"]
				@idx int,
				@activityAlarmTime DateTime,
				@callType nvarchar(50),
				@disposition nvarchar(255),
				@locationName nvarchar(255),
				@computer nvarchar(255)
			AS
			BEGIN
				begin transaction
				DECLARE @actType int
				SELECT @actType = idx from ActivityTypes where Abbr like @callType

				update Activity set ActivityAlarmTime = @activityAlarmTime, ActivityType = @actType, Disposition = @disposition, LocationName = @locationName where idx = @idx

				declare @masterCatalog nvarchar(10)
				declare @masterIdx int
				declare @runNumber nvarchar(50)
				if (exists(select * from Activity where idx = @idx))
				begin
					select @masterCatalog = MasterCatalog, @masterIdx = MasterIdx, @runNumber = runNumber from Activity where idx = @idx
					insert into UpdateInformation(EventID, MasterCatalog, MasterIdx, UpdateType, Computer, Description) values (@idx, @masterCatalog, @masterIdx, 2, @computer, 'Updated linked agency data for ' + @runNumber)
				end
				commit
			END
			 ";
            ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

    }
}
