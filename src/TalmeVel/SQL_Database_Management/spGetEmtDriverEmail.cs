/*
 * Installs, at version 1.2, a parameterless stored procedure that returns contactRef, WantWx and
 * WantMap for every contact entry of active members who have asked for these requests and have not
 * disabled all notifications. Execute runs on every database and calls InstallRoutine only when
 * CheckForUpdate returns false.
 */
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace TalmeVel.SQL_Database_Management
{
    class spGetEmtDriverEmail : SqlDbMgmt
    {
        string entityName = "GetEmtDriverEmail";
        string entityType = "Procedure";

        public spGetEmtDriverEmail()
        {
            
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            // No isPrimary check, so the install path runs on every connection.
            Prepare(conn, false);

            FillRoutinesTable(true);

            if (!CheckForUpdate(entityType, entityName, 1, 2))
            {
                InstallRoutine(1,2);
            }
        }

        //------------------------------
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
        }

        //------------------------------
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string method = GetGenerateMethod(entityType, entityName);

            // The join gives one row for each MemberContact entry, so a member with several
            // contacts appears several times. All three member flags must hold for a member's
            // contacts to be returned.
            string sql = method + " " + entityType + " [dbo].[" + entityName + "]\r\n" +
               @"				as
				begin
					select contactRef, WantWx, WantMap from MemberContact a join Members b on a.memberIdx = b.idx where b.Active = 1 and b.wantEMTDrvrReq = 1 and b.disableAllNotifications = 0
				end ";

            // SetVersionInfo records 1.2 after the procedure text has run.
            ExecuteNonQuery(sql, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

    }
}
