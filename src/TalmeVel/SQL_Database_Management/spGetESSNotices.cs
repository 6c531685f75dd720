/*
 * Installs, at version 1.3, a stored procedure that first deletes expired DeveloperComms rows and
 * then returns the unprocessed, unexpired notices addressed to a user name or a user type, newest
 * first. Execute runs on every database and calls InstallRoutine only when CheckForUpdate returns
 * false.
 */
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace TalmeVel.SQL_Database_Management
{
    class spGetESSNotices : SqlDbMgmt
    {
        string entityName = "GetESSNotices";
        string entityType = "Procedure";

        public spGetESSNotices()
        {
            
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            // isPrimary is not checked, so each database gets the procedure.
            Prepare(conn, false);

            FillRoutinesTable(true);

            if (!CheckForUpdate(entityType, entityName, 1, 3))
            {
                InstallRoutine(1,3);
            }
        }

        //------------------------------
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            // Only prepares the connection and reloads the routines table.
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        //------------------------------
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string method = GetGenerateMethod(entityType, entityName);

            // The delete runs on every call, before the select. An empty @username is replaced
            // with a fixed non-empty value, so rows whose recipient is empty no longer match by
            // name, and the recipienttype test alone decides. Both parameters are LIKE patterns,
            // so % in them widens the match.
            string sql = method + " " + entityType + " [dbo].[" + entityName + "]\r\n" +
               @"					@username nvarchar(50),
					@userType nvarchar(50)
				as
				begin
					begin transaction
					delete from DeveloperComms where expiration < GetDate()
					commit
					if (@username = '')
						select @username = 'Not this user'
					select * from DeveloperComms 
					where ((recipient like @username) or (recipienttype like @userType)) and processed = 0 and expiration > getdate()
					order by timestamp desc
				end ";

            ExecuteNonQuery(sql, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

    }
}
