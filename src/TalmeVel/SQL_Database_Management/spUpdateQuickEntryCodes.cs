/*
 * Installs the UpdateQuickEntryCodes stored procedure, which adds one row to CallQuickEntryCodes
 * and can empty the table first. Execute acts only when isPrimary is true; it then prepares, fills
 * the routines table and installs version 1.1 if CheckForUpdate returns false. The change-number
 * overload only prepares.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spUpdateQuickEntryCodes : SqlDbMgmt
    {
        private string entityName = "UpdateQuickEntryCodes";
        private string entityType = "Procedure";

        public spUpdateQuickEntryCodes() { }

        public override void Execute(SqlConnection conn, Boolean isPrimary)
        {
            if (isPrimary)
            {
                Prepare(conn, false);
                FillRoutinesTable(true);
                if (!CheckForUpdate(entityType, entityName, 1, 1))
                {
                    InstallRoutine(1, 1);
                }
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
            // Each call inserts exactly one row, so a full reload passes @ClearTable = 1 on the
            // first call and 0 after it. Any value other than 1, including NULL, keeps the
            // existing rows.
            string sql = genMthd + " " + entityType + " [dbo].[" + entityName + @"]
					@ClearTable as int,
					@CallGroup as nvarchar(50),
					@CallType as nvarchar(50),
					@CallTypeDescriptionText as nvarchar(50)
				as
				BEGIN
					begin transaction
					if (@ClearTable = 1)
						delete from CallQuickEntryCodes
		
					insert into CallQuickEntryCodes (callGroup, callType, callTypeDescriptionText) values 
						(@CallGroup, @CallType, @CallTypeDescriptionText)
					commit
				END
				 ";
            ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
