/*
 * Installs the ManageMemberCallTypeSelections stored procedure, which maintains the call types
 * linked to a member in MemberCallTypeSelections. It is recorded as version 1.1 when the version
 * check in Execute fails. The change-number overload performs no work at all.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
#pragma warning disable CS1591
	class spManageMemberCallTypeSelections : SqlDbMgmt
	{
		private string entityName = "ManageMemberCallTypeSelections";
		private string entityType = "Procedure";

		public spManageMemberCallTypeSelections() : base() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn);
			FillRoutinesTable(true);

			if (!CheckForUpdate(entityType, entityName, 1, 1))
			{
				InstallRoutine(1, 1);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string genMeth = GetGenerateMethod(entityType, entityName);
			string execSQL = "";
			// The two flags act independently. A caller can replace a member's list by sending
			// @clearMemberCallTypeSelections = 1 with the first call type, then 0 with each later
			// one. Sending @hasData = 0 with clear = 1 just empties the list.
			execSQL = genMeth + " " + entityType + " [dbo].[" + entityName + "]" + @"
					@memberIdx int,
					@callTypeIdx int,
					@hasData bit,
					@clearMemberCallTypeSelections bit
				as
				BEGIN
					begin transaction
					if (@clearMemberCallTypeSelections = 1)
						delete from MemberCallTypeSelections where memberIdx = @memberIdx

					if (@hasData = 1)
					begin
						INSERT INTO MemberCallTypeSelections (memberIdx, callTypeIdx)
							VALUES (@memberIdx, @callTypeIdx)
					end
					commit
				END
				 ";
			ExecuteNonQuery(execSQL, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
