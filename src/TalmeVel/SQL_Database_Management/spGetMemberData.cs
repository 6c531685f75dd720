/*
 * Keeps the GetMemberData stored procedure at version 1.14 and holds the script that defines it.
 * Execute binds the base class to the connection, loads the routines table and asks CheckForUpdate
 * about that version. Only on a false answer does InstallRoutine build the script, run it through
 * ExecuteNonQuery and record the version with SetVersionInfo. The procedure returns four result
 * sets: members, their contact rows, their call-type selections and all activity types.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spGetMemberData : SqlDbMgmt
	{
		private string entityName = "GetMemberData";
		private string entityType = "Procedure";

		public spGetMemberData()
		{
		}

		#region Public Methodes

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);

			// The 1, 14 pair here must match the pair passed to InstallRoutine, since that pair is
			// what gets recorded and later compared.
			if (!CheckForUpdate(entityType, entityName, 1, 14))
			{
				InstallRoutine(1, 14);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Install the new version of our procedure
		/// </summary>
		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			// GetGenerateMethod's result opens the statement, ahead of the entity type and the
			// bracketed procedure name.
			string generateMethod = GetGenerateMethod(entityType, entityName);
			// The lclIdx identity numbers the copied members 1, 2, 3 and so on in idx order, and
			// the two while loops walk that number to collect each member's MemberContact and
			// MemberCallTypeSelections rows with the member's loginName attached. With three
			// members, @limit is 3 and each loop runs for @ctr 1, 2 and 3. With no members, max
			// returns NULL, the comparison is not true and both loops are skipped. Name is built
			// as Surname, a comma and a space, then GivenName.
			string commandText =
				generateMethod + @" " + entityType + @" [dbo].[" + entityName + @"]
				as
				begin
				declare @t1 table
				(
					lclIdx int unique identity,
					idx int,
					loginName nvarchar(100),
					password nvarchar(50),
					Surname nvarchar(50),
					GivenName nvarchar(50),
					-- emailAddress nvarchar(100),
					-- notificationAddress nvarchar(100),
					Active int,
					role int,
					-- wantFireCall bit,
					-- wantMedCall bit,
					-- wantPoliceCall bit,
					wantAmboData bit,
					wantEMTDrvrReq bit,
					wantMedicReq bit,
					wantOperReq bit,
					disableAllNotifications bit,
					wantFirefighterReq bit,
					wantSelectiveCalls bit,
					RoloEdit bit,
					Name nvarchar(250),
					-- Code60 bit
					Initials nvarchar(10)
				)
				declare @t2 table
				(
					idx int,
					memberIdx int,
					loginName nvarchar(100),
					Enabled bit,
					contactRef nvarchar(100),
					WantWx bit,
					WantMap bit
				)
				declare @t3 table
				(
					idx int,
					memberIdx int,
					loginName nvarchar(100),
					callTypeIdx int
				)
				insert into @t1 select idx = a.idx, 
										loginName = a.loginName,
										password = a.password,
										Surname = a.Surname,
										GivenName = a.givenname,
										-- emailAddress = a.emailAddress,
										-- notificationAddress = a.notificationAddress,
										Active = a.active,
										role = a.role,
										-- wantFireCall = a.wantFireCall,
										-- wantMedCall = a.wantMedCall,
										-- wantPoliceCall = a.wantPoliceCall,
										wantAmboData = a.wantAmboData,
										wantEMTDrvrReq = a.wantEMTDrvrReq,
										wantMedicReq = a.wantMedicReq,
										wantOperReq = a.wantOperReq,
										disableAllNotifications = a.disableAllNotifications,
										wantFirefighterReq = a.wantFirefighterReq,
										wantSelectiveCalls = a.wantSelectiveCalls,
										RoloEdit = a.RoloEdit,
										Name = a.Surname + ', ' + a.GivenName,
										-- Code60 = a.Code60
										Initials = a.Initials
								from Members a order by idx

				declare @ctr int
				declare @limit int
				declare @userIdx int
				declare @loginName nvarchar(100)

				select @ctr = 0
				select @limit = max(lclIdx) from @t1
				while (@ctr < @limit)
				begin
					select @ctr = @ctr + 1

					select @userIdx = idx, @loginName = loginName from @t1 where lclIdx = @ctr
					if (exists(select * from MemberContact where memberIdx = @userIdx))
					begin
						insert into @t2 (idx, memberIdx, loginName, Enabled, contactRef, WantWx, WantMap)
							select idx, memberIdx, @loginName, Enabled, contactRef, WantWx, WantMap from MemberContact where memberIdx = @userIdx
					end
				end

				select @ctr = 0
				select @limit = max(lclIdx) from @t1
				while (@ctr < @limit)
				begin
					select @ctr = @ctr + 1

					select @userIdx = idx, @loginName = loginName from @t1 where lclIdx = @ctr
					if (exists(select * from MemberCallTypeSelections where memberIdx = @userIdx))
					begin
						insert into @t3 (idx, memberIdx, loginName, callTypeIdx)
							select idx, memberIdx, @loginName, callTypeIdx from MemberCallTypeSelections where memberIdx = @userIdx
					end
				end

				select * from @t1 order by Surname, GivenName
				select * from @t2 order by idx
				select * from @t3 order by idx
				select * from ActivityTypes order by idx
				end
				 ";
			ExecuteNonQuery(commandText, "InstallRoutine");
			// The version is written only after the script has run, so the stored version follows
			// the installed body.
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		#endregion
	}
}
