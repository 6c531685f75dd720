using System;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management {
	class spGetEventInformation : SqlDbMgmt {

		String entityName = "GetEventInformation";
		String entityType = "Procedure";

		public spGetEventInformation() { }

		/// <summary>
		/// isPrimary is not consulted here, so every connection takes the same path.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary) {
			Prepare(conn, false);
			FillRoutinesTable(true);

			// last version = 7.20

			if (!CheckForUpdate(entityType, entityName, 7, 20)) {
				// The same 7, 20 pair goes to both calls, so the version recorded matches the one
				// that was checked.
				InstallRoutine(7, 20);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber) {
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		private void InstallRoutine(int majorVersion, int minorVersion) {

			// The returned text is placed ahead of the object type and the bracketed name, so it
			// forms the opening verb of the statement.
			String genMethod = GetGenerateMethod(entityType, entityName);

			// Dispatcher comments are inserted into @cmtTable in idx order, so the identity cmtIdx
			// numbers them 1, 2, 3 in that order. The loop then walks cmtIdx from 1 up to its
			// maximum, appending each trimmed comment followed by CR LF. For example, comments ' A
			// ' and 'B' become 'A', CR LF, 'B', CR LF before the final trim. With no comments,
			// max(cmtIdx) is NULL, so the loop test is never true and comment is set from the
			// empty starting string.
			String sql = genMethod + " " + entityType + " [dbo].[" + entityName + "]" + @"
					@eventID int
				as
				begin
					begin transaction
					OPEN SYMMETRIC KEY WelritroSymetricKey DECRYPTION BY CERTIFICATE WELRITROCert;

					declare @resSet table
					(
						eventID int,
						runTime DateTime,
						callType nvarchar(50),
						LocationName nvarchar(255),
						address nvarchar(200) NULL,
						zip int,
						city nvarchar(50),
						state nvarchar(2),
						nature nvarchar(200) NULL,
						comment nvarchar(max),
						call911 bit,
						radioOperator nvarchar(50) NULL,
						recvdBy nvarchar(50) NULL,
						station1 bit,
						station2 bit,
						station3 bit,
						mutualAidTo nvarChar(200) NULL,
						mutualAidRecvd1 nvarchar(200) NULL,
						mutualAidRecvd2 nvarchar(200) NULL,
						mutualAidRecvd3 nvarchar(200) NULL,
						mutualAidRecvd4 nvarchar(200) NULL,
						mutualAidRecvd5 nvarchar(200) NULL,
						mutualAidRecvd6 nvarchar(200) NULL,
						mabasBox nvarchar(50) NULL,
						mabasAlarmNo nvarchar(50) NULL,
						fire10_74 DateTime NULL,
						elecCoName nvarchar(200) NULL,
						elec10_8 DateTime NULL,
						elec10_23 DateTime NULL,
						gasCoName nvarchar(200) NULL,
						gas10_8 DateTime NULL,
						gas10_23 DateTime NULL,	
						waterCoName nvarchar(200) NULL,
						water10_8 DateTime NULL,
						water10_23 DateTime NULL,
						otherCoName nvarchar(200) NULL,
						otherCo10_8 DateTime NULL,
						otherCo10_23 DateTime NULL,
						chaplainName nvarchar(200) NULL,
						chaplain10_8 DateTime NULL,
						chaplain10_23 DateTime NULL,
						policeName nvarchar(200) NULL,
						police10_8 DateTime NULL,
						police10_23 DateTime NULL,
						winn10_8 DateTime NULL,
						winn10_23 DateTime NULL,
						state10_8 DateTime NULL,
						state10_23 DateTime NULL,
						roscoe10_23 DateTime NULL,
						helo1Name nvarchar(200) NULL,
						helo110_8 DateTime NULL,
						helo110_23 DateTime NULL,
						helo110_19 DateTime NULL,
						helo110_96 DateTime NULL,
						helo2Name nvarchar(200) NULL,
						helo210_8 DateTime NULL,
						helo210_23 DateTime NULL,
						helo210_19 DateTime NULL,
						helo210_96 DateTime NULL,
						KnoxBoxLoc nvarchar(200) NULL,
						CallbackNum nvarchar(200) NULL,
						KeyHolder nvarchar(200) NULL,
						countyName nvarchar(200) NULL,
						stateName nvarchar(200) NULL,
						newsPaperDesc nvarchar(50) NULL,
						runNumber nvarchar(50) NULL,
						notificationMethod nvarchar(50) NULL,
						agencyRunNumber nvarchar(30) NULL,
						eLoc nvarchar(255),
						eAddress nvarchar(255),
						eCity nvarchar(50),
						eState nvarchar(2),
						eZip nvarchar(10),
						ePhone nvarchar(30),
						PageMethod int,
						IncidentClosed bit,
						Disposition nvarchar(255),
						DispatchTime DateTime
					)

					insert into @resSet (eventID) values (@eventID)

					declare @callType nvarchar(50)
					DECLARE @actType int

					select @actType = ActivityType from Activity where idx = @eventID
					select @callType = 	Abbr from ActivityTypes where idx = @actType
		
					update @resSet set callType = @callType where eventID = @eventID
					update @resSet set locationName = a.LocationName, address = ActivityAddress, zip = a.ActivityZip, city = a.ActivityCity, state = a.ActivityState, runTime = ActivityAlarmTime, nature = ActivityReason from Activity a where idx = @EventID
					update @resSet set call911 = a.call911, radioOperator = a.radioOperator, recvdBy = a.recvdBy from Activity a where idx = @EventID
					update @resSet set mutualAidRecvd1 = a.mutualAidRecvd1, mutualAidRecvd2 = a.mutualAidRecvd2, mutualAidRecvd3 = a.mutualAidRecvd3 from Activity a where idx = @EventID
					update @resSet set mutualAidRecvd4 = a.mutualAidRecvd4, mutualAidRecvd5 = a.mutualAidRecvd5, mutualAidRecvd6 = a.mutualAidRecvd6 from Activity a where idx = @EventID
					update @resSet set mutualAidTo = a.mutualAidTo from Activity a where idx = @EventID
					update @resSet set mabasBox = a.mabasBox, mabasAlarmNo = a.mabasAlarmNo, fire10_74 = a.fire10_74 from Activity a where idx = @EventID
					update @resSet set station1 = a.station1, station2 = a.station2, station3 = a.station3 from Activity a where idx = @EventID
					update @resSet set elecCoName=a.elecName, elec10_8=a.elec108, elec10_23=a.elec1023 from Activity a where idx = @EventID
					update @resSet set gasCoName=a.gasName, gas10_8=a.gas108, gas10_23=a.gas1023 from Activity a where idx = @EventID
					update @resSet set waterCoName=a.waterName, water10_8=a.water108, water10_23=a.water1023 from Activity a where idx = @EventID
					update @resSet set otherCoName=a.otherName, otherCo10_8=a.other108, otherCo10_23=a.other1023 from Activity a where idx = @EventID
					update @resSet set chaplainName=a.chaplain, chaplain10_8=a.chaplain108, chaplain10_23=a.chaplain1023 from Activity a where idx = @EventID
					update @resSet set policeName=a.policeName, police10_8=a.police108, police10_23=a.police1023 from Activity a where idx = @EventID
					update @resSet set winn10_8=a.county108, winn10_23 = a.county1023, state10_8=a.state108, state10_23=a.state1023 from Activity a where idx = @EventID
					update @resSet set helo1Name = a.helo1Name, helo110_8=a.helo1108, helo110_23=a.helo11023,
						helo110_19=a.helo11019, helo110_96=a.helo11096 from Activity a where idx = @EventID
					update @resSet set helo2Name = a.helo2Name, helo210_8=a.helo2108, helo210_23=a.helo21023,
						helo210_19=a.helo21019, helo210_96=a.helo21096 from Activity a where idx = @EventID
					update @resSet set KnoxBoxLoc = a.KnoxBoxLoc, CallbackNum = a.CallbackNum, KeyHolder = a.KeyHolder, newsPaperDesc = a.newsPaperDesc 
						from Activity a where idx = @eventID
					update @resSet set countyName = a.countyName, stateName = a.stateName, runNumber = a.runNumber from Activity a where idx = @eventID
					update @resSet set notificationMethod = a.notificationMethod, agencyRunNumber = a.agencyRunNumber from Activity a where idx = @eventID
					update @resSet set eLoc = a.eLoc, eAddress = a.eAddress, eCity = a.eCity, eState = a.eState, eZip = a.eZip, ePhone = a.ePhone from Activity a where idx = @eventID
					update @resSet set PageMethod = a.PageMethod, IncidentClosed = a.IncidentClosed from Activity a where idx = @eventID
					update @resSet set Disposition = a.Disposition from Activity a where idx = @eventID
					update @resSet set DispatchTime = a.DispatchTime from Activity a where idx = @eventID


					declare @cmtCount int
					declare @cmtLimit int
					declare @newComment nvarchar(max)
					declare @cmtTable table
					(
						cmtIdx int unique identity,
						idx int,
						comment nvarchar(max)
					)
					insert into @cmtTable(idx, comment) select idx, LTRIM(RTRIM(Comment)) from Activity_DispatcherComments where ActivityID = @eventID order by idx
					select @cmtCount = 0
					select @cmtLimit = max(cmtIdx) from @cmtTable
					select @newComment = ''
					while (@cmtCount < @cmtLimit)
					begin
						select @cmtCount = @cmtCount + 1
						select @newComment = @newComment + RTRIM(LTRIM(comment)) + char(13) + char(10) from @cmtTable where cmtIdx = @cmtCount
					end
					update @resSet set comment = RTRIM(LTRIM(@newComment))

					select * from @resSet

					CLOSE SYMMETRIC KEY WelritroSymetricKey;
					commit
				end
				 
				";

			// ExecuteNonQuery takes no connection argument, so it relies on state set earlier;
			// InstallRoutine is only reached after Prepare has run in Execute.
			ExecuteNonQuery(sql);
			// The version is recorded only after the script has run, so if ExecuteNonQuery throws,
			// 7.20 is not written.
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
