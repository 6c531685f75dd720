/*
 * Installs the UpdateReactPatientSubType stored procedure, which can empty ReactPatientSubType and
 * add one subtype to it. Execute prepares, fills the routines table and installs version 1.1 when
 * CheckForUpdate returns false, whatever isPrimary is. The change-number overload only prepares.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spUpdateReactPatientSubType : SqlDbMgmt
    {
        private string entityName = "UpdateReactPatientSubType";
        private string entityType = "Procedure";

        public spUpdateReactPatientSubType() { }

        public override void Execute(SqlConnection conn, Boolean isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
            if (!CheckForUpdate(entityType, entityName, 1, 1))
            {
                InstallRoutine(1, 1);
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
            // Clearing and inserting are independent. @ClearAllRecords = 1 with a NULL @SubType
            // only empties the table, and a non-null subtype is added with no duplicate check.
            string sql = genMthd + " " + entityType + " [dbo].[" + entityName + @"]
					@SubType nvarchar(200),
					@ClearAllRecords bit
				as
				begin
					begin transaction
					if (@ClearAllRecords = 1)
						delete from ReactPatientSubType

					if (@SubType is not null)
						insert into ReactPatientSubType (ptSubType) values (@SubType)
					commit
				end ";
            ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

    }
}
