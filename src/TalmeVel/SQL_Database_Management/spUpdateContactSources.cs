/*
 * Installs UpdateContactSources, a procedure that adds one DispatchContact value to
 * DispatchContactSources and can first empty that table. Only primary connections install it, at
 * version 1.0, when CheckForUpdate returns false.
 */
using System.Data.SqlClient;
using System.Windows.Forms;

namespace TalmeVel.SQL_Database_Management
{
    class spUpdateContactSources : SqlDbMgmt
    {
        private string entityName = "UpdateContactSources";
        private string entityType = "Procedure";
        public spUpdateContactSources()
        {
        }
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            if (isPrimary)
            {
                Prepare(conn, false);
                FillRoutinesTable(true);
                if (!CheckForUpdate(entityType, entityName, 1, 0))
                {
                    InstallRoutine(1, 0);
                }
            }
        }
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string command = GetGenerateMethod(entityType, entityName);
            command += " " + entityType + " [dbo].[" + entityName + "]";
            // A @ClearTable value of 1 removes all existing sources before the insert, inside the
            // same transaction, so the first call of a rebuild passes 1 and the rest pass 0.
            // Duplicate sources are inserted as new rows.
            command += @"
					@ClearTable as int,
					@Source as nvarchar(50)
				as
				BEGIN
					begin transaction
					if (@ClearTable = 1)
						delete from DispatchContactSources
		
					insert into DispatchContactSources (DispatchContact) values (@Source)
					commit
				END
				 ";
            ExecuteNonQuery(command, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
