/*
 * Installs the UpdateUserContact stored procedure, which clears or adds MemberContact rows for one
 * member. Execute prepares, fills the routines table and installs version 1.4 when CheckForUpdate
 * returns false. The change-number overload returns at once without preparing.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spUpdateUserContact : SqlDbMgmt
    {
        private string entityName = "UpdateUserContact";
        private string entityType = "Procedure";

        public spUpdateUserContact() { }

        public override void Execute(SqlConnection conn, Boolean isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
            if (!CheckForUpdate(entityType, entityName, 1, 4))
            {
                InstallRoutine(1, 4);
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            return;
        }

        void InstallRoutine(int majorVersion, int minorVersion)
        {
            string genMthd = GetGenerateMethod(entityType, entityName);
            string sql = "";
            // Clearing affects only the given @memberIdx. To replace a member's list, the first
            // call passes @clearAllContacts = 1 and later calls pass 0, and @hasData = 0 lets a
            // call clear without adding a row.
            sql = genMthd + " " + entityType + " [dbo].[" + entityName + @"]
					@memberIdx int,
					@hasData bit,
					@Enabled bit,
					@contactRef nvarchar(100),
					@wantWx bit,
					@wantMap bit,
					@clearAllContacts bit
				as
				BEGIN
					begin transaction
					if (@clearAllContacts = 1)
						delete from MemberContact where memberIdx = @memberIdx

					if (@hasData = 1)
					begin
						INSERT INTO MemberContact (memberIdx, Enabled, contactRef, WantWx, WantMap)
							VALUES (@memberIdx, @Enabled, @contactRef, @wantWx, @wantMap)
					end
					commit
				END
				 ";
            ExecuteNonQuery(sql, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
