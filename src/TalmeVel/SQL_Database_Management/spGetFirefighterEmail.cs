using System;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management {
	class spGetFirefighterEmail : SqlDbMgmt {

		String entityName = "GetFirefighterEmail";
		String entityType = "Procedure";

		public spGetFirefighterEmail() { }

		public override void Execute(SqlConnection conn, bool isPrimary) {
			Prepare(conn, false);
			FillRoutinesTable(true);

			// last version = 1.2

			if (!CheckForUpdate(entityType, entityName, 1, 2)) {
				InstallRoutine(1, 2);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber) {
		}

		private void InstallRoutine(int majorVersion, int minorVersion) {

			String genMethod = GetGenerateMethod(entityType, entityName);

			// The join yields one row per MemberContact row, so a member with several contacts
			// appears several times.
			String sql = genMethod + " " + entityType + " [dbo].[" + entityName + @"]
				as
				begin
					select contactRef, WantWx, WantMap from MemberContact a join Members b on a.memberIdx = b.idx where b.Active = 1 and b.wantFirefighterReq = 1 and b.disableAllNotifications = 0
				end ";

			ExecuteNonQuery(sql);
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
