/*
 * Installs UpdateCannedMessages, a procedure that inserts one name/text pair into CannedMessages
 * and can first empty the table. Only primary connections install it, at version 1.1, when
 * CheckForUpdate returns false.
 */
using System.Data.SqlClient;
using System.Windows.Forms;

namespace TalmeVel.SQL_Database_Management
{
    class spUpdateCannedMessages : SqlDbMgmt
    {
        private string entityName = "UpdateCannedMessages";
        private string entityType = "Procedure";
        public spUpdateCannedMessages()
        {
        }
        public override void Execute(SqlConnection conn, bool isPrimary)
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
        /// <summary>
        /// Unlike the other overload, this one does not check isPrimary, though it only prepares
        /// and loads routine info.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string command = GetGenerateMethod(entityType, entityName);
            command += " " + entityType + " [dbo].[" + entityName + "]";
            // Only a @ClearTable value of exactly 1 deletes every row first. A caller can rebuild
            // the list by sending 1 with the first message and 0 with each later one; both steps
            // share one transaction.
            command += @"
					@ClearTable as int,
					@MessageName as nvarchar(50),
					@MessageText as nvarchar(255)
				as
				BEGIN
					begin transaction
					if (@ClearTable = 1)
						delete from CannedMessages
		
					insert into CannedMessages (MessageName, MessageText) values 
						(@MessageName, @MessageText)
					commit
				END
				 ";
            ExecuteNonQuery(command, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
