using System;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management {
	class spGetLicenseInformation : SqlDbMgmt {

		String entityName = "GetLicenseInformation";
		String entityType = "Procedure";

		public spGetLicenseInformation() { }

		public override void Execute(SqlConnection conn, bool isPrimary) {

			// Only a primary connection gets the version 1.0 check and install; otherwise this
			// method does nothing, not even Prepare.
			if (isPrimary) {
				Prepare(conn, false);
				FillRoutinesTable(true);

				if (!CheckForUpdate(entityType, entityName, 1, 0)) {
					InstallRoutine(1, 0);
				}
			}
		}

		/// <summary>
		/// This overload prepares and loads the routines table whatever isPrimary holds, but it
		/// never installs.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber) {

			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		private void InstallRoutine(int majorVersion, int minorVersion) {

			String genMethod = GetGenerateMethod(entityType, entityName);

			String sql = genMethod + " " + entityType + " [dbo].[" + entityName + @"]
				as
				begin
					select * from ESSQualifier
				end ";

			ExecuteNonQuery(sql);
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
