/*
 * Installs or upgrades a set of SQL Server stored procedures, one per class, each class deriving
 * from SqlDbMgmt and naming its procedure through entityName and entityType. Execute(conn,
 * isPrimary) calls Prepare, then FillRoutinesTable, then asks CheckForUpdate about a fixed
 * major.minor pair. Only when CheckForUpdate returns false does InstallRoutine run. InstallRoutine
 * puts the value from GetGenerateMethod in front of the procedure type and name, sends the text
 * with ExecuteNonQuery and then records the same pair with SetVersionInfo. The installed
 * procedures change activity and lookup tables inside a transaction, and several also add an
 * UpdateInformation row naming the calling computer.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	/// <summary>
	/// Keeps the UpdateActivityTypes procedure at version 1.3, and does so on every Execute call
	/// whatever isPrimary holds.
	/// </summary>
	class spUpdateActivityTypes : SqlDbMgmt
	{
		/// <summary>
		/// entityName and entityType are handed to every helper call, so the version lookup, the
		/// generated statement and the recorded version all refer to the same procedure.
		/// </summary>
		string entityName = "UpdateActivityTypes";
		string entityType = "Procedure";
		public spUpdateActivityTypes()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			// Prepare is the only call here that receives the connection; the later calls take no
			// connection argument, so they depend on Prepare having run first.
			this.Prepare(conn, false);

			this.FillRoutinesTable(true);

			// The pair 1, 3 is passed both to the check and to InstallRoutine, so SetVersionInfo
			// stores exactly the version that was checked for.
			if (!CheckForUpdate(entityType, entityName, 1, 3))
			{
				InstallRoutine(1, 3);
			}
		}

		/// <summary>
		/// For this procedure the change-number path does nothing at all: no Prepare, no version
		/// check and no install.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
		}

		void InstallRoutine(int majorVersion, int minorVersion)
		{
			string doGenerate = GetGenerateMethod(entityType, entityName);

			string query = "";
			// The procedure updates the ActivityTypes row whose idx equals @idx, or inserts a new
			// row from the other five values when no such row exists, with both branches inside
			// one transaction. The insert lists no idx column, so @idx only decides between the
			// update and the insert.
			query = doGenerate + " " + entityType + " [dbo].[" + entityName + @"]
					@idx as int,
					@activity as nvarchar(50),
					@abbr as nvarchar(50),
					@fileName as nvarchar(255),
					@canUse as bit,
					@defaultNotification as int
				as
				BEGIN
					begin transaction
					if (exists(select * from ActivityTypes where idx = @idx))
					BEGIN
						update ActivityTypes set
							Activity = @activity,
							Abbr = @abbr,
							canUse = @canUse,
							fileName = @fileName,
							defaultNotification = @defaultNotification
							where
								idx = @idx
					END
					else
					BEGIN
						insert into ActivityTypes
							(Activity, Abbr, canUse, fileName, defaultNotification)
							values (@activity, @abbr, @canUse, @fileName, @defaultNotification)
		
					END
					commit
				END
				 ";

			ExecuteNonQuery(query, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}

	/// <summary>
	/// Keeps UpdateActivityVehicle at version 2.12; the procedure records one vehicle's times,
	/// mileage, hospital and crew for an event and logs the change.
	/// </summary>
	class spUpdateActivityVehicle : SqlDbMgmt
	{
		string entityName = "UpdateActivityVehicle";
		string entityType = "Procedure";
		public spUpdateActivityVehicle()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			this.Prepare(conn, false);

			this.FillRoutinesTable(true);

			// Version 2.12 must match the arguments passed to InstallRoutine, or the check and the
			// recorded version drift apart and the procedure is reinstalled on every run.
			if (!CheckForUpdate(entityType, entityName, 2, 12))
			{
				InstallRoutine(2, 12);
			}
		}

        /// <summary>
        /// This path only prepares the connection and fills the routines table; it neither checks
        /// the version nor installs anything.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            this.Prepare(conn, false);

            this.FillRoutinesTable(true);
        }
        void InstallRoutine(int majorVersion, int minorVersion)
		{
			// Any of the six time parameters whose year is before 1901 is set to NULL before the
			// update, so a value in the year 1900 clears that time. The audit row uses UpdateType
			// 4 and the event's runNumber, and names the vehicle by @alias when it is non-empty
			// and by @VehicleID otherwise.
			string doGenerate = GetGenerateMethod(entityType, entityName);
			// Installs UpdateActivityVehicle. The body takes the 'VehicleTblUpdate' app lock with
			// a 35-second timeout. A return of -1, -2 or -3 (timeout, cancel, deadlock) rolls back
			// and raises an error without writing or logging anything, so the caller sees the failure.
			string query = doGenerate + " " + entityType + " [dbo].[" + entityName + @"]
					@EventID integer,
					@VehicleID nchar(10),
					@Enroute datetime,
					@OnScene datetime,
					@ToHospital datetime,
					@AtHospital datetime,
					@Returning datetime,
					@InQuarters datetime,
					@MilesStart float,
					@MilesEnd float,
					@Hospital int,
					@HospitalName nvarchar(200),
					@MoveUp bit,
					@crewList nvarchar(800),
					@alias nvarchar(10),
					@computer nvarchar(255)
				AS
				BEGIN
					begin transaction
					DECLARE @vehActIdx integer
					DECLARE @vehID integer
					declare @result integer

					EXEC @result = sp_getapplock @Resource='VehicleTblUpdate', @LockMode='Exclusive', @LockTimeout=35000
					if @result in (-3, -2, -1)
					begin
						rollback transaction
						raiserror('Unable to acquire VehicleTblUpdate lock', 16, 1)
						return
					end
					else
					begin	
						select @vehID = idx from Vehicles where VehicleID like @VehicleID
						select @vehActIdx = idx from Activity_Vehicle where Activity = @EventID and VehicleID = @vehID
	
						if (@vehActIdx is NULL)
						BEGIN
							insert into Activity_Vehicle (Activity, VehicleID, Hospital, MoveUp) VALUES (@EventID, @vehID, @Hospital, @MoveUp)
							select @vehActIdx = idx from Activity_Vehicle where Activity = @EventID and VehicleID = @vehID
						END
	
						if (datepart(yy, @Enroute) < 1901)
							select @Enroute = null
						if (datepart(yy, @OnScene) < 1901)
							select @OnScene = null
						if (datepart(yy, @ToHospital) < 1901)
							select @ToHospital = null
						if (datepart(yy, @AtHospital) < 1901)
							select @AtHospital = null
						if (datepart(yy, @Returning) < 1901)
							select @Returning = null
						if (datepart(yy, @InQuarters) < 1901)
							select @InQuarters = null
		
						update Activity_Vehicle 
							set 
								T_10_8 = @Enroute, 
								T_10_23 = @OnScene,
								T_10_8_H = @ToHospital,
								T_10_23_H = @AtHospital,
								T_10_19 = @Returning,
								T_10_96 = @InQuarters,
								StartMileage = @MilesStart,
								EndMileage = @MilesEnd,
								Hospital = @Hospital,
								HospitalName = @HospitalName,
								MoveUp = @MoveUp,
								crewList = @crewList,
								Alias = @alias
							where idx = @vehActIdx

						declare @masterCatalog nvarchar(10)
						declare @masterIdx int
						declare @runNum nvarchar(50)
						select @masterCatalog = MasterCatalog, @masterIdx = MasterIdx, @runNum = runNumber from Activity where idx = @EventID
						declare @vName nvarchar(50)
						select @vName = @vehicleID
						if (@alias is not null)
							if (len(@alias) > 0)
								select @vName = @alias
						insert into UpdateInformation(EventID, MasterCatalog, MasterIdx, UpdateType, Computer, Description) values (@eventID, @masterCatalog, @masterIdx, 4, @computer, 'Updated times/miles for ' + @vName + ' on ' + @runNum)
						commit transaction
					END
				END
				 ";

			// SetVersionInfo must follow the install so the next CheckForUpdate sees 2.12 and
			// skips the reinstall.
			ExecuteNonQuery(query, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

	}

    /// <summary>
    /// Keeps UpdateCallFailureReasons at version 1.1; unlike the activity procedures, it is checked
    /// and installed only when isPrimary is true.
    /// </summary>
    class spUpdateCallFailureReasons : SqlDbMgmt
    {
        string entityName = "UpdateCallFailureReasons";
        string entityType = "Procedure";
        public spUpdateCallFailureReasons()
        {
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            // With isPrimary false this overload returns without even calling Prepare.
            if (isPrimary)
            {
                this.Prepare(conn, false);

                this.FillRoutinesTable(true);

                if (!CheckForUpdate(entityType, entityName, 1, 1))
                {
                    InstallRoutine(1, 1);
                }
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            this.Prepare(conn, false);

            this.FillRoutinesTable(true);
        }

        void InstallRoutine(int majorVersion, int minorVersion)
        {
            string doGenerate = GetGenerateMethod(entityType, entityName);
            // Each call inserts one IncidentFailureCodes row, and passing @ClearTable = 1 first
            // deletes every row in the table within the same transaction. A caller reloading a
            // full list therefore passes 1 on the first row and another value on the rest, because
            // each call with 1 empties what earlier calls wrote.
            string query = doGenerate + " " + entityType + " [dbo].[" + entityName + @"]
					@ClearTable as int,
					@CallGroup as nvarchar(50),
					@CallType as nvarchar(50),
					@CallTypeDescriptionText as nvarchar(50)
				as
				BEGIN
					begin transaction
					if (@ClearTable = 1)
						delete from IncidentFailureCodes
		
					insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values 
						(@CallGroup, @CallType, @CallTypeDescriptionText)
					commit
				END
				 ";

            ExecuteNonQuery(query, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }

    /// <summary>
    /// Keeps UpdateCellProviders at version 1.1, installed only when isPrimary is true, in the same
    /// way as the failure-reason procedure.
    /// </summary>
    class spUpdateCellProviders : SqlDbMgmt
    {
        string entityName = "UpdateCellProviders";
        string entityType = "Procedure";
        public spUpdateCellProviders()
        {
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            if (isPrimary)
            {
                this.Prepare(conn, false);

                this.FillRoutinesTable(true);

                if (!CheckForUpdate(entityType, entityName, 1, 1))
                {
                    InstallRoutine(1, 1);
                }
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            this.Prepare(conn, false);

            this.FillRoutinesTable(true);
        }

        void InstallRoutine(int majorVersion, int minorVersion)
        {
            string doGenerate = GetGenerateMethod(entityType, entityName);
            // @ClearTable = 1 empties CellProviders, then one provider name and suffix pair is
            // inserted, all in one transaction. For three providers, a load that sends 1, 0, 0
            // ends with exactly those three rows.
            string query = doGenerate + " " + entityType + " [dbo].[" + entityName + @"]
					@ClearTable as int,
					@ProviderName as nvarchar(50),
					@ProviderSuffix as nvarchar(50)
				as
				BEGIN
					begin transaction
					if (@ClearTable = 1)
						delete from CellProviders
		
					insert into CellProviders (ProviderName, ProviderSuffix) values 
						(@ProviderName, @ProviderSuffix)
					commit
				END
				 ";

            ExecuteNonQuery(query, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }

    /// <summary>
    /// Keeps UpdateCommentEntry at version 1.1 whether or not the connection is primary.
    /// </summary>
    class spUpdateCommentEntry : SqlDbMgmt
    {
        string entityName = "UpdateCommentEntry";
        string entityType = "Procedure";
        public spUpdateCommentEntry()
        {
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            this.Prepare(conn, false);

            this.FillRoutinesTable(true);

            if (!CheckForUpdate(entityType, entityName, 1, 1))
            {
                InstallRoutine(1, 1);
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            this.Prepare(conn, false);

            this.FillRoutinesTable(true);
        }

        void InstallRoutine(int majorVersion, int minorVersion)
        {
            string doGenerate = GetGenerateMethod(entityType, entityName);
            // The procedure trims leading and trailing spaces from @comment before storing it in
            // the Activity_DispatcherComments row picked by @idx. @eventID only serves to look up
            // the run number for the UpdateInformation row, which is written with UpdateType 1.
            string query = doGenerate + " " + entityType + " [dbo].[" + entityName + @"]
					@eventID int,
					@idx int,
					@comment nvarchar(max),
					@computer as nvarchar(255)
				as
				begin
					begin transaction
					update Activity_DispatcherComments set comment = LTRIM(RTRIM(@comment)) where idx = @idx
					declare @runNumber nvarchar(50)
					select @runNumber = RunNumber from Activity where idx = @eventID
					insert into UpdateInformation(EventID, UpdateType, Computer, Description) values (@eventID, 1, @computer, 'Modified comments for ' + @runNumber)
					commit
				end ";

            ExecuteNonQuery(query, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }

    /// <summary>
    /// Keeps UpdateEventData at version 7.27; the procedure rewrites an incident's Activity row and
    /// recomputes the highest run number for the current year.
    /// </summary>
    class spUpdateEventData : SqlDbMgmt
    {
        string entityName = "UpdateEventData";
        string entityType = "Procedure";
        public spUpdateEventData()
        {
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            this.Prepare(conn, false);

            this.FillRoutinesTable(true);

            // Version 7.27 is passed both to the check and to the install so that the stored
            // version matches what was just installed.
            if (!CheckForUpdate(entityType, entityName, 7, 27))
            {
                InstallRoutine(7, 27);
            }
        }

        /// <summary>
        /// As in the other classes, this path stops after FillRoutinesTable.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            this.Prepare(conn, false);

            this.FillRoutinesTable(true);
        }

        void InstallRoutine(int majorVersion, int minorVersion)
        {
            // The procedure maps @callType to an ActivityTypes idx by matching Abbr with LIKE,
            // then writes the incident fields to Activity row @eventID through a series of updates
            // on that one row. @runNumber and @notificationMethod are written only when not NULL,
            // so passing NULL keeps their stored values. Every other parameter overwrites its
            // column, even when it holds its NULL default. The symmetric key is opened at the
            // start and closed just before the audit insert.
            string doGenerate = GetGenerateMethod(entityType, entityName);
            // After the updates, every runNumber from Activity rows whose alarm time falls in the
            // current year is copied into @runNums and scored. A run number scores only when it
            // contains '-' and the two characters just before the first '-' convert to the current
            // year modulo 100, and its score is then its trailing digits. For 'R07-0153' with
            // @year 7, the '-' is at position 4, the substring from position 2 gives '07', and
            // reading back from the end collects '0153', so runValue is 153. Other run numbers
            // score 0, and the largest score is written to the HighestRunNumberThisYear site
            // parameter.
            string query = doGenerate + " " + entityType + " [dbo].[" + entityName + @"]
					@eventID int,
					@runTime DateTime,
					@callType nvarchar(50),
					@locationName nvarchar(255),
					@address nvarchar(200) = NULL,
					@zip int = NULL,
					@city nvarchar(50) = NULL,
					@state nvarchar(2) = NULL,
					@nature nvarchar(200) = NULL,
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
					@Disposition nvarchar(255),
					@computer nvarchar(255)
				AS
				BEGIN
					begin transaction
					OPEN SYMMETRIC KEY WelritroSymetricKey DECRYPTION BY CERTIFICATE WELRITROCert;

					DECLARE @actType int
					SELECT @actType = idx from ActivityTypes where Abbr like @callType

					update Activity set ActivityType = @actType, LocationName = @locationName, ActivityAddress = @address, ActivityZip = @zip, ActivityCity = @city, ActivityState = @state, ActivityReason = @nature, ActivityAlarmTime = @runTime
						where idx = @EventID
					update Activity set call911 = @call911, radioOperator = @radioOperator, recvdBy = @recvdBy where idx = @EventID
					update Activity set mutualAidTo = @mutualAidTo where idx = @EventID
					update Activity set mutualAidRecvd1 = @mutualAidRecvd1, mutualAidRecvd2 = @mutualAidRecvd2, mutualAidRecvd3 = @mutualAidRecvd3 where idx = @EventID
					update Activity set mutualAidRecvd4 = @mutualAidRecvd4, mutualAidRecvd5 = @mutualAidRecvd5, mutualAidRecvd6 = @mutualAidRecvd6 where idx = @EventID
					update Activity set mabasBox = @mabasBox, mabasAlarmNo = @mabasAlarmNo, fire10_74 = @fire10_74 where idx = @EventID
					update Activity set station1 = @station1, station2 = @station2, station3 = @station3 where idx = @EventID
					update Activity set chaplain = @chaplainName, chaplain108=@chaplain10_8, chaplain1023=@chaplain10_23 where idx = @EventID
					update Activity set elecName=@elecCoName, elec108=@elec10_8, elec1023=@elec10_23 where idx=@EventID
					update Activity set gasName=@gasCoName, gas108=@gas10_8, gas1023=@gas10_23 where idx = @EventID
					update Activity set waterName=@waterCoName, water108=@water10_8, water1023=@water10_23 where idx = @EventID
					update Activity set otherName=@otherCoName, other108=@otherCo10_8, other1023=@otherCo10_23 where idx = @EventID
					update Activity set policeName=@policeName, police108=@police10_8, police1023=@police10_23 where idx = @EventID
					update Activity set county108=@winn10_8, county1023=@winn10_23, state108=@state10_8, state1023=@state10_23 where idx = @EventID
					update Activity set helo1Name = @helo1Name, helo1108=@helo110_8, helo11023=@helo110_23,
						helo11019=@helo110_19, helo11096=@helo110_96 where idx = @EventID
					update Activity set helo2Name = @helo2Name, helo2108=@helo210_8, helo21023=@helo210_23,
						helo21019=@helo210_19, helo21096=@helo210_96 where idx = @EventID
					update Activity set KnoxBoxLoc = @knoxBoxLoc, CallbackNum = @callbackNum, KeyHolder = @keyHolder, newsPaperDesc = @newsPaperDesc
						where idx = @eventID

					update Activity set countyName = @countyName, stateName = @stateName, agencyRunNumber = @agencyRunNumber, IncidentClosed = @IncidentClosed where idx = @eventID
					if (@runNumber is not null)
						update Activity set runNumber = @runNumber where idx = @eventID
					if (@notificationMethod is not null)
						update Activity set notificationMethod = @notificationMethod where idx = @eventID

					update Activity set eLoc = @eLoc, eAddress = @eAddress, eCity = @eCity, eState = @eState, eZip = @eZip, ePhone = @ePhone where idx = @eventID

					update Activity set Disposition = @Disposition where idx = @eventID

					declare @runNums table
					(
						idx integer unique identity,
						runNumber nvarchar(50),
						runValue int
					)
	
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

					CLOSE SYMMETRIC KEY WelritroSymetricKey;
					insert into UpdateInformation(EventID, UpdateType, Computer, Description) values (@eventID, 1, @computer, 'Updated incident info for ' + @runNumber)
					commit
				END
				 ";

            ExecuteNonQuery(query, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
