/*
 * Installs or upgrades the UpdateUsers stored procedure, which updates, deletes or adds a member
 * row depending on the idx passed. The two-argument Execute binds the connection, loads the
 * routine list and runs InstallRoutine only when the recorded version is below 1.13. The
 * three-argument form does nothing.
 */
namespace TalmeVel.SQL_Database_Management
{
    internal class spUpdateUsers : SqlDbMgmt
    {
		/// <summary>
		/// The same name and type appear both in the DDL text and as the key in the version
		/// history.
		/// </summary>
		private string entityName = "UpdateUsers";
		private string entityType = "Procedure";

		public spUpdateUsers()
            : base()
		{}

		/// <summary>
		/// isPrimary is ignored, so this runs on every database it is given.
		/// </summary>
		override public void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
		{
			Prepare(conn);
            FillRoutinesTable();
            if (!CheckForUpdate(entityType, entityName, 1, 13))
			{
				InstallRoutine(1, 13);
			}
		}

		override public void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary, int changeNumber)
		{
			// non-primary database instances don't/can't update
		}

		/// <summary>
		/// FillRoutinesTable must run first so that GetGenerateMethod can pick ALTER for an
		/// existing procedure. ExecuteNonQuery logs failures instead of throwing, so SetVersionInfo
		/// runs either way.
		/// </summary>
		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string genMethod = GetGenerateMethod(entityType, entityName);
			string command = @"";
			// An existing idx updates that member and selects idx. A negative idx that matches no
			// member deletes member -idx, children first: call-type selections, then contacts,
			// then the row. For example, idx -42 removes member 42. Otherwise the member is
			// inserted only when the login name is free, and the new idx is selected. If the login
			// is taken, nothing changes and nothing is selected.
			command = genMethod + " " + entityType + " [dbo].[" + entityName + @"]
					@idx as int,
					@loginName as nvarchar(100),
					@password as nvarchar(50),
					@Surname as nvarchar(50),
					@GivenName as nvarchar(50),
					@Active as int,
					@Role as int,
					@wantAmboData as bit,
					@wantEMTDrvrReq as bit,
					@wantMedicReq as bit,
					@wantOperReq as bit,
					@disableAllNotifications as bit,
					@wantFirefighterReq as bit,
					@wantSelectiveCalls as bit,
					@roloEdit as bit,
					@Initials as nvarchar(10)
				as
				BEGIN
					begin transaction
					declare @deletedIdx int
					select @deletedIdx = convert(int, @idx) * -1
	
					if (exists(select * from Members where idx = @idx))
					BEGIN
						update Members
							set loginName = @loginName,
							password = @password,
							surname = @Surname,
							givenname = @GivenName,
							Active = @Active,
							Role = @Role,
							wantAmboData = @wantAmboData,
							wantEMTDrvrReq = @wantEMTDrvrReq,
							wantMedicReq = @wantMedicReq,
							wantOperReq = @wantOperReq,
							disableAllNotifications = @disableAllNotifications,
							wantFirefighterReq = @wantFirefighterReq,
							wantSelectiveCalls = @wantSelectiveCalls,
							RoloEdit = @roloEdit,
							Initials = @Initials
							where
								idx = @idx
							select @idx
					END
					else if @deletedIdx > 0
					begin
						delete from MemberCallTypeSelections where memberIdx = @deletedIdx
						delete from MemberContact where memberIdx = @deletedIdx
						delete from Members where idx = @deletedIdx
						select @idx
					end
					else if (not exists (select * from Members where loginName = @loginName))
					BEGIN
						insert into Members
							(loginName, password, Surname, GivenName, Active, Role,
							wantAmboData, wantEMTDrvrReq, wantMedicReq, wantOperReq, 
							disableAllNotifications, wantFirefighterReq, wantSelectiveCalls, RoloEdit, Initials)
							values (@loginName, @password, @Surname, @GivenName, @Active, @Role,
							@wantAmboData, @wantEMTDrvrReq, @wantMedicReq, @wantOperReq, 
							@disableAllNotifications, @wantFirefighterReq, @wantSelectiveCalls, @roloEdit, @Initials)
						select idx from Members where loginName = @loginName
					END
					commit
				END
				 ";

            ExecuteNonQuery(command);
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
