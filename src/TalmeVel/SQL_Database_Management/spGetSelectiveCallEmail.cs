/*
 * Keeps the GetSelectiveCallEmail stored procedure at version 1.11. The procedure returns four
 * member and call-type result sets in a single call. Execute installs it when CheckForUpdate
 * returns false and records the version afterwards. The changeNumber overload has an empty body.
 */
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spGetSelectiveCallEmail : SqlDbMgmt
    {
        private string entityName = "GetSelectiveCallEmail";
        private string entityType = "Procedure";

        public spGetSelectiveCallEmail() { }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);

            /* check version */
            if (!CheckForUpdate(entityType, entityName, 1, 11)) { InstallRoutine(1, 11); }
        }

        /*
         * This should only be called for Secondary databases that
         * may be getting updated after the primary has been upgraded. 
         */
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            /* don't want a DROP generated here */
            string sql = GetGenerateMethod(this.entityType, this.entityName);

            // The result sets come back in this order: active members with notifications enabled,
            // each with a constant 0 Select column and a 'Surname, GivenName' Name, sorted by that
            // name; then enabled MemberContact rows; then every MemberCallTypeSelections row; then
            // every ActivityTypes row. A reader must advance through the sets in that order.
            // Adding or reordering a select shifts every set after it.
            sql += @" " + entityType + " [dbo].[" + entityName + @"]
					@callType nvarchar(50)
				as
				begin
					select 0 as 'Select', Surname + ', ' + GivenName as 'Name', idx, wantSelectiveCalls, wantAmboData from Members where Active = 1 and disableAllNotifications = 0 order by Surname + ', ' + GivenName
					select * /* MemberIdx, contactRef */ from MemberContact where Enabled = 1
					select * /* memberIdx, callTypeIdx */ from MemberCallTypeSelections
					select * from ActivityTypes

					-- select @callType = LTRIM(RTRIM(@callType))
					-- if (@callType = '')
					-- 	select 0 as 'Select', Surname + ', ' + GivenName as 'Name', contactRef, wantAmboData, wantFireCall, wantMedCall, wantPoliceCall, wantSelectiveCalls, Code60 from MemberContact a join Members b on a.memberIdx = b.idx where b.Active = 1 and b.disableAllNotifications = 0 and LTRIM(RTRIM(contactRef)) != '' order by Surname + ', ' + GivenName
					-- else
					-- 	select 0 as 'Select', Surname + ', ' + GivenName as 'Name', contactRef, wantAmboData, wantFireCall, wantMedCall, wantPoliceCall, wantSelectiveCalls, Code60 from MemberContact a join Members b on a.memberIdx = b.idx where b.Active = 1 and wantSelectiveCalls = 1 and b.disableAllNotifications = 0 order by Surname + ', ' + GivenName
				end ";

            this.ExecuteNonQuery(sql, "InstallRoutine");

            // The recorded 1.11 must match the pair passed to CheckForUpdate in Execute, so that
            // both sides compare the same version.
            SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
        }
    }
}
