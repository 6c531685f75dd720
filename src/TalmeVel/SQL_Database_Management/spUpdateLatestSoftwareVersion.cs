/*
 * Installs the UpdateLatestSoftwareVersion stored procedure, which writes the
 * LatestSoftwareVersion entry of SiteParameters and inserts it when it is absent. Execute prepares
 * the connection and fills the routines table, then installs version 1.2 only when CheckForUpdate
 * returns false. The change-number overload stops after preparation.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spUpdateLatestSoftwareVersion : SqlDbMgmt
    {
        private string entityName = "UpdateLatestSoftwareVersion";
        private string entityType = "Procedure";

        public spUpdateLatestSoftwareVersion() { }

        public override void Execute(SqlConnection conn, Boolean isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
            if (!CheckForUpdate(entityType, entityName, 1, 2))
            {
                InstallRoutine(1, 2);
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
            // The exists test means a second call updates the row rather than adding another one.
            // A row created here gets AllowForDisplay and ReadOnlyParameter both set to 1.
            string sql = genMthd + " " + entityType + " [dbo].[" + entityName + @"]
				@VersionNumber nvarchar(50)
				as
				begin
				begin transaction
				if (exists(select * from SiteParameters where ParmName = 'LatestSoftwareVersion'))
					update SiteParameters set ParmValue = @VersionNumber where ParmName = 'LatestSoftwareVersion'
				else
					insert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter)
						values ('LatestSoftwareVersion', @VersionNumber, 1, 1)
				commit
				end ";
            ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

    }
}
