/*
 * Installs or updates the GetRunNotificationEmail stored procedure. The procedure returns contact
 * rows for active members who have not disabled notifications and who have selected a given call
 * type. Execute prepares the connection and fills the routines table, then asks CheckForUpdate
 * about version 1.9. When that returns false, InstallRoutine builds the procedure text and runs
 * it, and only then records 1.9 through SetVersionInfo.
 */
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spGetRunNotificationEmail : SqlDbMgmt
    {
        private string entityName = "GetRunNotificationEmail";
        private string entityType = "Procedure";

        public spGetRunNotificationEmail() { }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            // Prepare and FillRoutinesTable run before CheckForUpdate. CheckForUpdate gets the
            // same type, name and version pair as InstallRoutine, so keep both pairs equal when
            // the version is raised.
            Prepare(conn, false);
            FillRoutinesTable(true);

            /* check version */
            if (!CheckForUpdate(entityType, entityName, 1, 9)) { InstallRoutine(1, 9); }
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

            // Inside the procedure, @callType is trimmed and matched with LIKE against
            // ActivityTypes.Abbr, so ' Fire ' finds Fire. When no abbreviation matches,
            // @callTypeIdx stays null and the else branch runs instead. That branch returns
            // members subscribed to Med or Fire, grouped so that a member selected for both
            // appears once per contact.
            sql += @" " + entityType + " [dbo].[" + entityName + @"]
					@callType as nvarchar(50)
				as
				begin
					select @callType = LTRIM(RTRIM(@callType))

					declare @callTypeIdx int
					select @callTypeIdx = idx from ActivityTypes where Abbr like @callType

					if (@callTypeIdx is not null)
					begin
						select contactRef, WantWx, WantMap, Enabled
							from ((MemberContact a join Members b on a.memberIdx = b.idx) join MemberCallTypeSelections c on b.idx = c.memberIdx) 
							where b.Active = 1 and 
								b.disableAllNotifications = 0 and
								c.callTypeIdx = @callTypeIdx
					end
					else
					begin
					    select contactRef, WantWx, WantMap, Enabled
						    from (((MemberContact a 
							    join Members b on a.memberIdx = b.idx) 
							    join MemberCallTypeSelections c on b.idx = c.memberIdx) 
							    join ActivityTypes d on c.callTypeIdx = d.idx)
						    where b.Active = 1 and 
							    b.disableAllNotifications = 0 and
							    d.Abbr in ('Med', 'Fire')
						    group by contactRef, WantWx, WantMap, Enabled
					end
				end ";

            this.ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
        }
    }
}
