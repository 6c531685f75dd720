/*
 * Installs a SQL Server stored procedure that writes one field of an event per call, picking the
 * column by a field number and the value from a typed parameter. Both Execute overloads call
 * Prepare and then FillRoutinesTable. Only the two-argument overload then asks CheckForUpdate
 * about version 1.3 and, when it answers false, calls InstallRoutine. InstallRoutine builds the
 * DDL text, runs it through ExecuteNonQuery and records the version with SetVersionInfo. The
 * entityType and entityName fields are passed to every one of those base-class calls, so the name
 * inside the DDL and the name used for version tracking stay the same.
 */
using TalmeVel.SQL_Database_Management;
using System;
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	/// <summary>
	/// Derives from SqlDbMgmt and overrides both Execute overloads, but only the two-argument
	/// overload can install the procedure.
	/// </summary>
	class spUpdateEventDataField : SqlDbMgmt
	{
		/// <summary>
		/// Spliced into the DDL as [dbo].[UpdateEventDataField] and also passed to
		/// GetGenerateMethod, CheckForUpdate and SetVersionInfo. Changing it renames the created
		/// procedure and the key its version is stored under at the same time.
		/// </summary>
		string entityName = "UpdateEventDataField";
		/// <summary>
		/// Passed to the same base-class calls and placed in the DDL right after the generate
		/// method, so it must be an object kind SQL Server accepts in that position.
		/// </summary>
		string entityType = "Procedure";

		/// <summary>
		/// Takes no arguments, and all work happens in Execute.
		/// </summary>
		public spUpdateEventDataField() { }

		/// <summary>
		/// Installs version 1.3 only when CheckForUpdate returns false for this routine.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			// The setup calls run before the version check, with fixed literal arguments rather
			// than values taken from the parameters.
			Prepare(conn, false);
			FillRoutinesTable(true);

			// Version 1.3 is the target. If CheckForUpdate returns false, InstallRoutine(1, 3)
			// runs; if it returns true, the method ends without touching the database object.
			// Moving to a new version means changing both number pairs together, because
			// InstallRoutine passes the same numbers on to SetVersionInfo.
			if (!CheckForUpdate(entityType, entityName, 1, 3))
			{
				// Runs the DDL first and then records 1.3, so if ExecuteNonQuery throws,
				// SetVersionInfo is not reached.
				InstallRoutine(1, 3);
			}

		}

		/// <summary>
		/// Takes a change number but only performs the same two setup calls. It never checks the
		/// version or installs anything, so changeNumber does not affect what happens here.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		void InstallRoutine(int majorVersion, int minorVersion)
		{
			// The returned string becomes the first word of the DDL, ahead of entityType and the
			// bracketed name, so it must be a DDL keyword that fits that position.
			string method = GetGenerateMethod(entityType, entityName);
			// @fieldNum selects one branch, and the value comes from the parameter whose type and
			// width fit the target column. Fields 2 to 59 and 62 to 66 set one Activity column
			// where idx equals @eventID and write NULL if that value is NULL, while fields 60 and
			// 61 skip the update on NULL. Field 1 maps @nv50Field to an ActivityTypes idx through
			// Abbr LIKE and stores NULL when nothing matches. Field 67 updates the event's
			// Activity_DispatcherComments row, or inserts one if none exists. Fields 68 to 76 open
			// the symmetric key, store the ENCRYPTBYKEY result in one PatientInfo column, insert
			// the row if it is missing, and close the key.
			string sql = method + " " + entityType + " [dbo].[" + entityName + @"]
					@eventID int,
					@fieldNum int,
					@bitField bit = NULL,
					@dtField DateTime = NULL,
					@intField int = NULL,
					@nv1Field nvarchar(1) = NULL,
					@nv2Field nvarchar(2) = NULL,
					@nv10Field nvarchar(10) = NULL,
					@nv15Field nvarchar(15) = NULL,
					@nv30Field nvarchar(30) = NULL,
					@nv50Field nvarchar(50) = NULL,
					@nv200Field nvarchar(200) = NULL,
					@nv255Field nvarchar(255) = NULL,
					@nvMaxField nvarchar(max) = NULL,
					@computer nvarchar(255)

/*
					@runTime DateTime,
					@callType nvarchar(50),
					@address nvarchar(200) = NULL,
					@zip int = NULL,
					@city nvarchar(50) = NULL,
					@state nvarchar(2) = NULL,
					@nature nvarchar(200) = NULL,
					@comment nvarchar(max),
					@ptFirstName nvarchar(200),
					@ptMI nvarchar(1),
					@ptLastName nvarchar(200),
					@ptAddress nvarchar(200),
					@ptCity nvarchar(200),
					@ptState nvarchar(2),
					@ptZip nvarchar(10),
					@ptPhone nvarchar(15),
					@ptBirth nvarchar(15),
					@call911 bit,
					@radioOperator nvarchar(50) = NULL,
					@recvdBy nvarchar(50) = NULL,
					@station1 bit,
					@station2 bit,
					@station3 bit,
					@mutualAidTo nvarChar(200) = NULL,
					@mutualAidRecvd1 nvarchar(200) = NULL,
					@mutualAidRecvd2 nvarchar(200) = NULL,
					@mutualAidRecvd3 nvarchar(200) = NULL,
					@mutualAidRecvd4 nvarchar(200) = NULL,
					@mutualAidRecvd5 nvarchar(200) = NULL,
					@mutualAidRecvd6 nvarchar(200) = NULL,
					@mabasBox nvarchar(50) = NULL,
					@mabasAlarmNo nvarchar(50) = NULL,
					@fire10_74 DateTime = NULL,
					@elecCoName nvarchar(200) = NULL,
					@elec10_8 DateTime = NULL,
					@elec10_23 DateTime = NULL,
					@gasCoName nvarchar(200) = NULL,
					@gas10_8 DateTime = NULL,
					@gas10_23 DateTime = NULL,	
					@waterCoName nvarchar(200) = NULL,
					@water10_8 DateTime = NULL,
					@water10_23 DateTime = NULL,
					@otherCoName nvarchar(200) = NULL,
					@otherCo10_8 DateTime = NULL,
					@otherCo10_23 DateTime = NULL,
					@chaplainName nvarchar(200) = NULL,
					@chaplain10_8 DateTime = NULL,
					@chaplain10_23 DateTime = NULL,
					@policeName nvarchar(200) = NULL,
					@police10_8 DateTime = NULL,
					@police10_23 DateTime = NULL,
					@winn10_8 DateTime = NULL,
					@winn10_23 DateTime = NULL,
					@state10_8 DateTime = NULL,
					@state10_23 DateTime = NULL,
					@otherName nvarchar(200) = NULL,
					@other10_8 DateTime = NULL,
					@other10_23 DateTime = NULL,
					@helo1Name nvarchar(200) = NULL,
					@helo110_8 DateTime = NULL,
					@helo110_23 DateTime = NULL,
					@helo110_19 DateTime = NULL,
					@helo110_96 DateTime = NULL,
					@helo2Name nvarchar(200) = NULL,
					@helo210_8 DateTime = NULL,
					@helo210_23 DateTime = NULL,
					@helo210_19 DateTime = NULL,
					@helo210_96 DateTime = NULL,
					@knoxBoxLoc nvarchar(200) = NULL,
					@callbackNum nvarchar(200) = NULL,
					@keyHolder nvarchar(200) = NULL,
					@countyName nvarchar(200) = NULL,
					@stateName nvarchar(200) = NULL,
					@newsPaperDesc nvarchar(50) = NULL,
					@runNumber nvarchar(50) = NULL,
					@notificationMethod nvarchar(50) = NULL, 
					@agencyRunNumber nvarchar(30) = NULL,
					@eLoc nvarchar(255),
					@eAddress nvarchar(255),
					@eCity nvarchar(50),
					@eState nvarchar(2),
					@eZip nvarchar(10),
					@ePhone nvarchar(30),
					@IncidentClosed bit,
*/
				AS
				BEGIN
					begin transaction
					IF @fieldNum = 1
					BEGIN
						DECLARE @actType int
						SELECT @actType = idx from ActivityTypes where Abbr like @nv50Field
						UPDATE Activity set ActivityType = @actType where idx = @EventID
					END
					ELSE IF @fieldNum = 2
						UPDATE Activity set ActivityAddress = @nv200Field where idx = @EventID
					ELSE IF @fieldNum = 3
						UPDATE Activity set ActivityZip = @intField where idx = @EventID
					ELSE IF @fieldNum = 4
						UPDATE Activity set ActivityCity = @nv50Field where idx = @EventID
					ELSE IF @fieldNum = 5
						UPDATE Activity set ActivityState = @nv2Field where idx = @EventID
					ELSE IF @fieldNum = 6
						UPDATE Activity set ActivityReason = @nv200Field where idx = @EventID
					ELSE IF @fieldNum = 7
						UPDATE Activity set ActivityAlarmTime = @dtField where idx = @EventID
					ELSE IF @fieldNum = 8
						UPDATE Activity set call911 = @bitField where idx = @EventID
					ELSE IF @fieldNum = 9
						UPDATE Activity set radioOperator = @nv50Field where idx = @EventID
					ELSE IF @fieldNum = 10
						UPDATE Activity set recvdBy = @nv50Field where idx = @EventID
					ELSE IF @fieldNum = 11
						UPDATE Activity set mutualAidTo = @nv200Field where idx = @EventID
					ELSE IF @fieldNum = 12
						UPDATE Activity set mutualAidRecvd1 = @nv200Field where idx = @EventID
					ELSE IF @fieldNum = 13
						UPDATE Activity set mutualAidRecvd2 = @nv200Field where idx = @EventID
					ELSE IF @fieldNum = 14
						UPDATE Activity set mutualAidRecvd3 = @nv200Field where idx = @EventID
					ELSE IF @fieldNum = 15
						UPDATE Activity set mutualAidRecvd4 = @nv200Field where idx = @EventID
					ELSE IF @fieldNum = 16
						UPDATE Activity set mutualAidRecvd5 = @nv200Field where idx = @EventID
					ELSE IF @fieldNum = 17
						UPDATE Activity set mutualAidRecvd6 = @nv200Field where idx = @EventID
					ELSE IF @fieldNum = 18
						UPDATE Activity set station1 = @bitField where idx = @EventID
					ELSE IF @fieldNum = 19
						UPDATE Activity set station2 = @bitField where idx = @EventID
					ELSE IF @fieldNum = 20
						UPDATE Activity set station3 = @bitField where idx = @EventID
					ELSE IF @fieldNum = 21
						UPDATE Activity set mabasBox = @nv50Field where idx = @EventID
					ELSE IF @fieldNum = 22
						UPDATE Activity set mabasAlarmNo = @nv50Field where idx = @EventID
					ELSE IF @fieldNum = 23
						UPDATE Activity set fire10_74 = @dtField where idx = @EventID
					ELSE IF @fieldNum = 24
						UPDATE Activity set chaplain = @nv200Field where idx = @EventID
					ELSE IF @fieldNum = 25
						UPDATE Activity set chaplain108 = @dtField where idx = @EventID
					ELSE IF @fieldNum = 26
						UPDATE Activity set chaplain1023 = @dtField where idx = @EventID

					ELSE IF @fieldNum = 27
						UPDATE Activity set elecName = @nv200Field where idx = @EventID
					ELSE IF @fieldNum = 28
						UPDATE Activity set elec108 = @dtField where idx = @EventID
					ELSE IF @fieldNum = 29
						UPDATE Activity set elec1023 = @dtField where idx = @EventID

					ELSE IF @fieldNum = 30
						UPDATE Activity set gasName = @nv200Field where idx = @EventID
					ELSE IF @fieldNum = 31
						UPDATE Activity set gas108 = @dtField where idx = @EventID
					ELSE IF @fieldNum = 32
						UPDATE Activity set gas1023 = @dtField where idx = @EventID

					ELSE IF @fieldNum = 33
						UPDATE Activity set waterName = @nv200Field where idx = @EventID
					ELSE IF @fieldNum = 34
						UPDATE Activity set water108 = @dtField where idx = @EventID
					ELSE IF @fieldNum = 35
						UPDATE Activity set water1023 = @dtField where idx = @EventID

					ELSE IF @fieldNum = 36
						UPDATE Activity set otherName = @nv200Field where idx = @EventID
					ELSE IF @fieldNum = 37
						UPDATE Activity set other108 = @dtField where idx = @EventID
					ELSE IF @fieldNum = 38
						UPDATE Activity set other1023 = @dtField where idx = @EventID

					ELSE IF @fieldNum = 39
						UPDATE Activity set policeName = @nv200Field where idx = @EventID
					ELSE IF @fieldNum = 40
						UPDATE Activity set police108 = @dtField where idx = @EventID
					ELSE IF @fieldNum = 41
						UPDATE Activity set police1023 = @dtField where idx = @EventID

					ELSE IF @fieldNum = 42
						UPDATE Activity set countyName = @nv200Field where idx = @EventID
					ELSE IF @fieldNum = 43
						UPDATE Activity set county108 = @dtField where idx = @EventID
					ELSE IF @fieldNum = 44
						UPDATE Activity set county1023 = @dtField where idx = @EventID

					ELSE IF @fieldNum = 45
						UPDATE Activity set stateName = @nv200Field where idx = @EventID
					ELSE IF @fieldNum = 46
						UPDATE Activity set state108 = @dtField where idx = @EventID
					ELSE IF @fieldNum = 47
						UPDATE Activity set state1023 = @dtField where idx = @EventID

					ELSE IF @fieldNum = 48
						UPDATE Activity set helo1Name = @nv200Field where idx = @EventID
					ELSE IF @fieldNum = 49
						UPDATE Activity set helo1108 = @dtField where idx = @EventID
					ELSE IF @fieldNum = 50
						UPDATE Activity set helo11023 = @dtField where idx = @EventID

					ELSE IF @fieldNum = 51
						UPDATE Activity set helo2Name = @nv200Field where idx = @EventID
					ELSE IF @fieldNum = 52
						UPDATE Activity set helo2108 = @dtField where idx = @EventID
					ELSE IF @fieldNum = 53
						UPDATE Activity set helo21023 = @dtField where idx = @EventID

					ELSE IF @fieldNum = 54
						UPDATE Activity set KnoxBoxLoc = @nv200Field where idx = @EventID
					ELSE IF @fieldNum = 55
						UPDATE Activity set CallbackNum = @nv200Field where idx = @EventID
					ELSE IF @fieldNum = 56
						UPDATE Activity set KeyHolder = @nv200Field where idx = @EventID
					ELSE IF @fieldNum = 57
						UPDATE Activity set newsPaperDesc = @nv50Field where idx = @EventID
					ELSE IF @fieldNum = 58
						UPDATE Activity set agencyRunNumber = @nv30Field where idx = @EventID
					ELSE IF @fieldNum = 59
						UPDATE Activity set IncidentClosed = @bitField where idx = @EventID
					ELSE IF @fieldNum = 60
						BEGIN
							if (@nv50Field is not null)
								UPDATE Activity set runNumber = @nv50Field where idx = @EventID
						END
					ELSE IF @fieldNum = 61
						BEGIN
							if (@nv50Field is not null)
								UPDATE Activity set notificationMethod = @nv50Field where idx = @EventID
						END
					ELSE IF @fieldNum = 62
						UPDATE Activity set eLoc = @nv255Field where idx = @EventID
					ELSE IF @fieldNum = 63
						UPDATE Activity set eAddress = @nv255Field where idx = @EventID
					ELSE IF @fieldNum = 64
						UPDATE Activity set eCity = @nv255Field where idx = @EventID
					ELSE IF @fieldNum = 65
						UPDATE Activity set eState = @nv10Field where idx = @EventID
					ELSE IF @fieldNum = 66
						UPDATE Activity set ePhone = @nv30Field where idx = @EventID
					ELSE IF @fieldNum = 67
						BEGIN
							IF exists(select * from Activity_DispatcherComments where ActivityID = @eventID)
								update Activity_DispatcherComments set Comment = @nvMaxField where ActivityID = @eventID
							ELSE
								insert into Activity_DispatcherComments (ActivityID, Comment) values (@eventID, @nvMaxField)
						END
					ELSE IF @fieldNum in (68, 69, 70, 71, 72, 73, 74, 75, 76)
						BEGIN
							OPEN SYMMETRIC KEY WelritroSymetricKey DECRYPTION BY CERTIFICATE WELRITROCert;
							IF @fieldNum = 68
								BEGIN
									IF (NOT EXISTS(SELECT * FROM PatientInfo WHERE ActivityIdx = @EventID))
										INSERT INTO PatientInfo (ActivityIdx, FirstName) values (@EventID, ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @nv200Field))
									ELSE
										update PatientInfo set FirstName = ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @nv200Field) WHERE ActivityIdx = @EventID

								END
							ELSE IF @fieldNum = 69
								BEGIN
									IF (NOT EXISTS(SELECT * FROM PatientInfo WHERE ActivityIdx = @EventID))
										INSERT INTO PatientInfo (ActivityIdx, MiddleInitial) values (@EventID, ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @nv1Field))
									ELSE
										update PatientInfo set MiddleInitial = ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @nv1Field) WHERE ActivityIdx = @EventID

								END
							ELSE IF @fieldNum = 70
								BEGIN
									IF (NOT EXISTS(SELECT * FROM PatientInfo WHERE ActivityIdx = @EventID))
										INSERT INTO PatientInfo (ActivityIdx, LastName) values (@EventID, ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @nv200Field))
									ELSE
										update PatientInfo set LastName = ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @nv200Field) WHERE ActivityIdx = @EventID

								END
							ELSE IF @fieldNum = 71
								BEGIN
									IF (NOT EXISTS(SELECT * FROM PatientInfo WHERE ActivityIdx = @EventID))
										INSERT INTO PatientInfo (ActivityIdx, Address) values (@EventID, ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @nv200Field))
									ELSE
										update PatientInfo set Address = ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @nv200Field) WHERE ActivityIdx = @EventID

								END
							ELSE IF @fieldNum = 72
								BEGIN
									IF (NOT EXISTS(SELECT * FROM PatientInfo WHERE ActivityIdx = @EventID))
										INSERT INTO PatientInfo (ActivityIdx, City) values (@EventID, ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @nv200Field))
									ELSE
										update PatientInfo set City = ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @nv200Field) WHERE ActivityIdx = @EventID

								END
							ELSE IF @fieldNum = 73
								BEGIN
									IF (NOT EXISTS(SELECT * FROM PatientInfo WHERE ActivityIdx = @EventID))
										INSERT INTO PatientInfo (ActivityIdx, State) values (@EventID, ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @nv2Field))
									ELSE
										update PatientInfo set State = ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @nv2Field) WHERE ActivityIdx = @EventID

								END
							ELSE IF @fieldNum = 74
								BEGIN
									IF (NOT EXISTS(SELECT * FROM PatientInfo WHERE ActivityIdx = @EventID))
										INSERT INTO PatientInfo (ActivityIdx, Zip) values (@EventID, ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @nv10Field))
									ELSE
										update PatientInfo set Zip = ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @nv10Field) WHERE ActivityIdx = @EventID

								END
							ELSE IF @fieldNum = 75
								BEGIN
									IF (NOT EXISTS(SELECT * FROM PatientInfo WHERE ActivityIdx = @EventID))
										INSERT INTO PatientInfo (ActivityIdx, Phone) values (@EventID, ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @nv15Field))
									ELSE
										update PatientInfo set Phone = ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @nv15Field) WHERE ActivityIdx = @EventID

								END
							ELSE IF @fieldNum = 76
								BEGIN
									IF (NOT EXISTS(SELECT * FROM PatientInfo WHERE ActivityIdx = @EventID))
										INSERT INTO PatientInfo (ActivityIdx, Birth) values (@EventID, ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @nv15Field))
									ELSE
										update PatientInfo set Birth = ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), @nv15Field) WHERE ActivityIdx = @EventID

								END
							CLOSE SYMMETRIC KEY WelritroSymetricKey;
						END

					if (exists (select * from ActivityTypes where Abbr like 'MD REACT'))
					begin
						declare @mdReactType int
						declare @traumaType int
						select @mdReactType = idx from ActivityTypes where Abbr like 'MD REACT'
						select @traumaType = idx from ActivityTypes where Abbr like 'TRAUMA'
						if ((@actType = @mdReactType) or (@actType = @traumaType))
						begin
							if not exists(select * from ReactData where EventIdx = @eventID)
							begin
								insert into ReactData 
									(eventIdx, needsReview, diagnosis, issues, patientAcceptance, 
									ptSubType, ptType, recPhysician, recUnit, refFacility, refPhysician,
									transportTeam, TransportType) 
								values 
									(@eventID, 0, '', '', 0, 
									'', 0, '', '', '', '',
									'', 0)
							end
						end
					end
	
					declare @runNums table
					(
						idx integer unique identity,
						runNumber nvarchar(50),
						runValue int
					)
	
					DECLARE @runTime DateTime
					SELECT @runTime = ActivityAlarmTime from Activity where idx = @EventID
					insert into @runNums(runNumber) select runNumber from Activity where YEAR(ActivityAlarmTime) = YEAR(getdate())
	
					declare @year int
					select @year = datepart(yy, getdate()) % 100
	
					declare @maxRows int
					declare @row int
					declare @workRun nvarchar(50)
					declare @pos int
					declare @char nvarchar(1)
					declare @teststr nvarchar(50)
					declare @runInt int
					declare @compYear int
	
					select @maxRows = max(idx) from @runNums
					select @row = 0
					while (@row < @maxRows)
					begin
						select @row = @row + 1
						select @workRun = runNumber from @runNums where idx = @row
			
						-- get final characters from string that are digits
						select @testStr = ''
						select @char = '1'
						select @runInt = 0
						select @compYear = 0
						select @pos = charindex('-', @workRun)
						if (@pos > 0)
						begin
							select @compYear = convert(int, substring(@workRun, @pos - 2, 2))
							if (@compYear = @year)
							begin
								select @pos = len(@workRun)
								while (@pos >= 0) and (@char >= '0') and (@char <= '9')
								begin
									select @char = substring(@workRun, @pos, 1)
									if (@char >= '0') and (@char <= '9')
									begin
										select @testStr = @char + @testStr
										select @pos = @pos - 1
									end
								end	
							end
						end
						if (len(@testStr) > 0)
							select @runInt = convert(int, @testStr)
						update @runNums set runValue = @runInt where idx = @row			
					end

					declare @maxRun int
					select @maxRun = max(runValue) from @runNums
	
					UPDATE SiteParameters set parmValue = convert(nvarchar, @maxRun) where parmName like 'HighestRunNumberThisYear'

					insert into UpdateInformation(EventID, UpdateType, Computer) values (@eventID, 1, @computer)
					commit
				END
				 ";

			// Each call also recomputes the year's highest run number. It copies runNumber from
			// every Activity row whose alarm time falls in the current year. For each value
			// containing '-' whose two preceding characters equal the current year modulo 100, it
			// reads the digits at the end of the string. With a current two-digit year yy,
			// 'yy-0157' gives 157, while 'yy-0157A' or a value without '-' gives 0. The maximum is
			// written as text to the SiteParameters row named HighestRunNumberThisYear.
			ExecuteNonQuery(sql, "InstallRoutine");

			// Uses the same entityType and entityName that Execute passes to CheckForUpdate,
			// together with the numbers Execute supplied, here 1 and 3.
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}	
	}
}
