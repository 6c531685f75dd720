/*
 * Brings the Activity table's schema up to date through numbered change steps. Each step is
 * identified as major*100+minor and is recorded with SetVersionInfo once it has run. The
 * two-argument Execute creates the table when it is missing and then walks steps 1.00 to 1.30 in
 * order, while the three-argument Execute applies a single step from 1.31 to 1.44. Either way a
 * step is attempted only when CheckForUpdate returns false for its version, and it is routed to
 * ManageKeysAndIndices, AddColumns or PopulateDataSet. Each of these builds an optional SQL
 * statement, runs it through ExecuteNonQuery and then records the version, so a step counts as
 * done even when its statement was skipped.
 */
using System.Data;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class tblActivity : SqlDbMgmt
	{
		/// <summary>
		/// Serves both as the table name spliced into SQL text and as the entity key passed to
		/// CheckForUpdate and SetVersionInfo.
		/// </summary>
		private string entityName = "Activity";
		/// <summary>
		/// Also spliced into CreateTable's CREATE statement, so it has to remain a valid SQL object
		/// keyword as well as a version key.
		/// </summary>
		private string entityType = "Table";

	    public tblActivity()
		{
		}

        /// <summary>
        /// Walks every step from 1.00 through 1.30 in ascending order, so later steps find what
        /// earlier ones built; for example step 126 fills IncidentClosed, which step 125 adds
        /// earlier in the same pass.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);

            //Create the table if it doesn't already exist
            if (!CheckTableExists(entityName))
                CreateTable(1, 0);

            // Read after any CreateTable call, so columns already in the base script (such as
            // RunNumber) are seen by AddColumns and not added again; it is read only once, so
            // columns added later in the loop are not reflected in it.
            DataTable tableSchema = GetTableSchema(entityName);

            // minorVersion holds the whole change number: 112 gives 112/100 = 1 and 112%100 = 12,
            // i.e. version 1.12. The range starts at 100, i.e. version 1.0, which falls through to
            // AddColumns when unrecorded.
            for (int minorVersion = 100; minorVersion <= 130; minorVersion++)
            {
                if (!CheckForUpdate(entityType, entityName, minorVersion / 100, minorVersion % 100))
                {
                    if (minorVersion == 112 || minorVersion == 113)
                    {
                        ManageKeysAndIndices(minorVersion / 100, minorVersion % 100);
                    }
                    else if (minorVersion == 126 || minorVersion == 127)
                    {
                        PopulateDataSet(minorVersion / 100, minorVersion % 100);
                    }
                    else
                    {
                        // Numbers with no case in AddColumns (such as 103, 109, 129 and 100
                        // itself) run no SQL there but are still recorded as applied.
                        AddColumns(tableSchema, minorVersion / 100, minorVersion % 100);
                    }
                }
            }
        }


		/// <summary>
		/// Applies only the one step named by changeNumber; numbers outside 131–144 match no case
		/// and do nothing after the preparation calls. Unlike the other overload, this one does not
		/// create the table.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
            Prepare(conn, false);

            FillRoutinesTable(true);

            // Fetched before the switch because steps 142 and 143 need it to test for their
            // columns.
            DataTable tableSchema = base.GetTableSchema("Activity");

			switch (changeNumber)
			{
				// Steps 131–141 each go to ManageKeysAndIndices and differ only in the number
				// passed; major and minor are recomputed per case, e.g. 131 gives 1 and 31.
				case 131:
                    int major = changeNumber / 100;
                    int minor = changeNumber % 100;
					if (!CheckForUpdate(entityType, entityName, major, minor))
					{
						ManageKeysAndIndices(major, minor);
					}
					return;
                case 132:
                    major = changeNumber / 100;
                    minor = changeNumber % 100;
                    if (!CheckForUpdate(entityType, entityName, major, minor))
                    {
                        ManageKeysAndIndices(major, minor);
                    }
                    return;
				case 133:
                    major = changeNumber / 100;
                    minor = changeNumber % 100;
					if (!CheckForUpdate(entityType, entityName, major, minor))
					{
						ManageKeysAndIndices(major, minor);
					}
					return;
				case 134:
                    major = changeNumber / 100;
                    minor = changeNumber % 100;
					if (!CheckForUpdate(entityType, entityName, major, minor))
					{
						ManageKeysAndIndices(major, minor);
					}
					return;
				case 135:
                    major = changeNumber / 100;
                    minor = changeNumber % 100;
					if (!CheckForUpdate(entityType, entityName, major, minor))
					{
						ManageKeysAndIndices(major, minor);
					}
					return;
				case 136:
                    major = changeNumber / 100;
                    minor = changeNumber % 100;
					if (!CheckForUpdate(entityType, entityName, major, minor))
					{
						ManageKeysAndIndices(major, minor);
					}
					return;
				case 137:
                    major = changeNumber / 100;
                    minor = changeNumber % 100;
					if (!CheckForUpdate(entityType, entityName, major, minor))
					{
						ManageKeysAndIndices(major, minor);
					}
					return;
				case 138:
                    major = changeNumber / 100;
                    minor = changeNumber % 100;
					if (!CheckForUpdate(entityType, entityName, major, minor))
					{
						ManageKeysAndIndices(major, minor);
					}
					return;
				case 139:
                    major = changeNumber / 100;
                    minor = changeNumber % 100;
					if (!CheckForUpdate(entityType, entityName, major, minor))
					{
						ManageKeysAndIndices(major, minor);
					}
					return;
				case 140:
                    major = changeNumber / 100;
                    minor = changeNumber % 100;
					if (!CheckForUpdate(entityType, entityName, major, minor))
					{
						ManageKeysAndIndices(major, minor);
					}
					return;
				case 141:
                    major = changeNumber / 100;
                    minor = changeNumber % 100;
					if (!CheckForUpdate(entityType, entityName, major, minor))
					{
						ManageKeysAndIndices(major, minor);
					}
					return;
                // Steps 142 and 143 add DispatchLocation and DispatchTime, and step 144 then fills
                // DispatchTime, so 144 has to come after 143.
                case 142:
                    major = changeNumber / 100;
                    minor = changeNumber % 100;
                    if (!CheckForUpdate(entityType, entityName, major, minor))
                    {
                        AddColumns(tableSchema, major, minor);
                    }
                    return;
                case 143:
                    major = changeNumber / 100;
                    minor = changeNumber % 100;
                    if (!CheckForUpdate(entityType, entityName, major, minor))
                    {
                        AddColumns(tableSchema, major, minor);
                    }
                    return;
                case 144:
                    major = changeNumber / 100;
                    minor = changeNumber % 100;
                    if (!CheckForUpdate(entityType, entityName, major, minor))
                    {
                        PopulateDataSet(major, minor);
                    }
                    return;

			}
		}


        /// <summary>
        /// Picks one ADD CONSTRAINT or CREATE INDEX by change number and issues it only when
        /// TestKeyOrIndexExists finds no object of that name, so a step whose object already exists
        /// runs no SQL.
        /// </summary>
        private void ManageKeysAndIndices(int majorVersion, int minorVersion)
        {
            string sql = "";

            switch (majorVersion * 100 + minorVersion)
            {
                //1st go at this
                case 112:
                    // PK_Activity is already part of CreateTable's script, so on a table created
                    // there this test finds it and no statement is built.
                    if (!TestKeyOrIndexExists(entityName, "PK_Activity"))
                        sql = "ALTER TABLE " + entityName + " ADD CONSTRAINT PK_Activity PRIMARY KEY CLUSTERED (idx)";
                    break;
                case 113:
                    if (!TestKeyOrIndexExists(entityName, "IX_Activity_1"))
                        sql = "CREATE NONCLUSTERED INDEX IX_Activity_1 ON Activity(ActivityAlarmTime DESC)";
                    break;
                // 1_31 uses C# digit separators and equals 131, the value computed from major 1
                // and minor 31.
                case 1_31: //Change number 131
                    // These indexes name MasterCatalog, MasterIdx, LocationName, IncidentClosed
                    // and agencyRunNumber, which exist only after AddColumns steps 107, 108, 130,
                    // 125 and 117 have run.
                    if (!TestKeyOrIndexExists(entityName, "IX_Activity_2"))
                        sql = "CREATE NONCLUSTERED INDEX IX_Activity_2 " +
                            "ON Activity (MasterCatalog, ActivityAlarmTime) " +
                            "INCLUDE(idx, ActivityType, ActivityReason, ActivityAddress, RunNumber, MasterIdx, LocationName)";
                    break;
                case 1_32:
                    if (!TestKeyOrIndexExists(entityName, "IX_Activity_3"))
                        sql = "CREATE NONCLUSTERED INDEX IX_Activity_3 " +
                            "ON Activity (MasterCatalog, MasterIdx, ActivityAlarmTime) " +
                            "INCLUDE(idx, ActivityType, ActivityAddress, RunNumber, IncidentClosed, LocationName)";
                    break;
                case 1_33:
                    if (!TestKeyOrIndexExists(entityName, "IX_Activity_4"))
                        sql = "CREATE NONCLUSTERED INDEX IX_Activity_4 " +
                            "ON Activity (MasterCatalog, MasterIdx, ActivityAlarmTime)";
                    break;
                case 1_34:
                    if (!TestKeyOrIndexExists(entityName, "IX_Activity_5"))
                        sql = "CREATE NONCLUSTERED INDEX IX_Activity_5 " +
                            "ON Activity (MasterIdx)";
                    break;
                case 1_35:
                    if (!TestKeyOrIndexExists(entityName, "IX_Activity_6"))
                        sql = "CREATE NONCLUSTERED INDEX IX_Activity_6 " +
                            "ON Activity (MasterIdx) " +
                            "INCLUDE (idx, RunNumber, MasterCatalog)";
                    break;
                case 1_36:
                    if (!TestKeyOrIndexExists(entityName, "IX_Activity_7"))
                        sql = "CREATE NONCLUSTERED INDEX IX_Activity_7 " +
                            "ON Activity (MasterIdx, MasterCatalog) " +
                            "INCLUDE (idx, RunNumber, agencyRunNumber)";
                    break;
                case 1_37:
                    if (!TestKeyOrIndexExists(entityName, "IX_Activity_8"))
                        sql = "CREATE NONCLUSTERED INDEX IX_Activity_8 " +
                            "ON Activity (MasterIdx) " +
                            "INCLUDE (MasterCatalog)";
                    break;
                case 1_38:
                    if (!TestKeyOrIndexExists(entityName, "IX_Activity_9"))
                        sql = "CREATE NONCLUSTERED INDEX IX_Activity_9 " +
                            "ON Activity (ActivityType, ActivityAlarmTime) " +
                            "INCLUDE (idx, ActivityAddress, RunNumber, MasterCatalog, MasterIdx)";
                    break;
                case 1_39:
                    if (!TestKeyOrIndexExists(entityName, "IX_Activity_10"))
                        sql = "CREATE NONCLUSTERED INDEX IX_Activity_10 " +
                            "ON Activity (ActivityType, ActivityAlarmTime) " +
                            "INCLUDE (idx, ActivityAddress, RunNumber, MasterCatalog, MasterIdx, LocationName)";
                    break;
                case 1_40:
                    if (!TestKeyOrIndexExists(entityName, "IX_Activity_11"))
                        sql = "CREATE NONCLUSTERED INDEX IX_Activity_11 " +
                            "ON Activity (ActivityType, MasterCatalog, MasterIdx, ActivityAlarmTime) " +
                            "INCLUDE (idx, ActivityAddress, RunNumber, IncidentClosed, LocationName)";
                    break;
                case 1_41:
                    if (!TestKeyOrIndexExists(entityName, "IX_Activity_12"))
                        sql = "CREATE NONCLUSTERED INDEX IX_Activity_12 " +
                            "ON Activity (MasterIdx, MasterCatalog)";
                    break;
            }

            // The string is empty either when the object already exists or when the number has no
            // case; in both situations the SQL is skipped, but SetVersionInfo below still runs.
            if (!string.IsNullOrEmpty(sql))
                ExecuteNonQuery(sql, "ManageKeysAndIndices");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }


		/// <summary>
		/// Adds or alters one column per change number, usually guarded by TestColumnExists against
		/// the schema snapshot taken in Execute.
		/// </summary>
		private void AddColumns(System.Data.DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string sql = "";

			switch (majorVersion * 100 + minorVersion)
			{
			//1st crack at db versioning
			case 101:
					// RunNumber is NOT NULL, so the default 'Unassigned' is the value existing
					// rows receive when the column is added.
					if (!TestColumnExists(tableSchema, "RunNumber"))
					{
						sql = "ALTER TABLE [dbo].[Activity] ADD RunNumber [nvarchar] (50) NOT NULL default 'Unassigned'";
					}
				break;
			case 102:
					if (!TestColumnExists(tableSchema, "NotificationMethod"))
					{
						sql = "ALTER TABLE [dbo].[Activity] ADD NotificationMethod [nvarchar] (50) NOT NULL default ''";
					}
				break;
			case 106:
					if (!TestColumnExists(tableSchema, "PatientName"))
					{
						sql = "ALTER TABLE [dbo].[Activity] ADD PatientName [nvarchar] (200) NOT NULL default ''";
					}
				break;
			case 107:
					if (!TestColumnExists(tableSchema, "MasterCatalog"))
					{
						// MasterCatalog and MasterIdx are added as nullable with no default, so
						// existing rows hold NULL in them.
						sql = "ALTER TABLE [dbo].[Activity] ADD MasterCatalog [nvarchar](255)";
					}
				break;
			case 108:
					if (!TestColumnExists(tableSchema, "MasterIdx"))
					{
						sql = "ALTER TABLE [dbo].[Activity] ADD MasterIdx [int]";
					}
				break;
			case 110:
				//Get rid of default constraint, since we've added a value to the enum that is the default.
				//Doesn't hurt to allow NULL anyway, so go with that...
				sql = "ALTER TABLE [dbo].[Activity] ALTER COLUMN ActivityType [int] NULL";
				break;
			// No TestColumnExists call precedes this statement, so it is issued whenever version
			// 1.14 is not yet recorded.
			case 114:
				sql = "ALTER TABLE [dbo].[Activity] ADD ePatientName [varbinary] (2048) NULL";
				break;
			case 117:
				// Like most columns here, this one is NOT NULL with a default, which lets the
				// ALTER succeed on a table that already has rows by filling them with the default.
				if (!TestColumnExists(tableSchema, "agencyRunNumber"))
				{
					sql = "ALTER TABLE [dbo].[Activity] ADD agencyRunNumber [nvarchar] (30) NOT NULL default ''";
				}
				break;
			case 118:
				if (!TestColumnExists(tableSchema, "eLoc"))
				{
					sql = "ALTER TABLE [dbo].[Activity] ADD eLoc [nvarchar] (255) NOT NULL default ''";
				}
				break;
			case 119:
				if (!TestColumnExists(tableSchema, "eAddress"))
				{
					sql = "ALTER TABLE [dbo].[Activity] ADD eAddress [nvarchar] (255) NOT NULL default ''";
				}
				break;
			case 120:
				if (!TestColumnExists(tableSchema, "eCity"))
				{
					sql = "ALTER TABLE [dbo].[Activity] ADD eCity [nvarchar] (50) NOT NULL default ''";
				}
				break;
			case 121:
				if (!TestColumnExists(tableSchema, "eState"))
				{
					sql = "ALTER TABLE [dbo].[Activity] ADD eState [nvarchar] (2) NOT NULL default ''";
				}
				break;
			case 122:
				if (!TestColumnExists(tableSchema, "eZip"))
				{
					sql = "ALTER TABLE [dbo].[Activity] ADD eZip [nvarchar] (10) NOT NULL default ''";
				}
				break;
			case 123:
				if (!TestColumnExists(tableSchema, "ePhone"))
				{
					sql = "ALTER TABLE [dbo].[Activity] ADD ePhone [nvarchar] (30) NOT NULL default ''";
				}
				break;
			case 124:
				if (!TestColumnExists(tableSchema, "PageMethod"))
				{
					sql = "ALTER TABLE [dbo].[Activity] ADD PageMethod [int] NOT NULL default 0";
				}
				break;
			case 125:
				if (!TestColumnExists(tableSchema, "IncidentClosed"))
				{
					sql = "ALTER TABLE [dbo].[Activity] ADD IncidentClosed [bit] NOT NULL default 0";
				}
				break;
			case 128:
				if (!TestColumnExists(tableSchema, "Disposition"))
				{
					sql = "ALTER TABLE [dbo].[Activity] ADD Disposition [nvarchar](255) NOT NULL default ''";
				}
				break;
			case 130:
				if (!TestColumnExists(tableSchema, "LocationName"))
				{
					sql = "ALTER TABLE [dbo].[Activity] ADD LocationName [nvarchar](255) NOT NULL default ''";
				}
				break;
                case 142:
                    if (!TestColumnExists(tableSchema, "DispatchLocation"))
                    {
                        sql = "ALTER TABLE [dbo].[Activity] ADD DispatchLocation [int] NOT NULL default 1";
                    }
                    break;
                case 143:
                    if (!TestColumnExists(tableSchema, "DispatchTime"))
                    {
                        // Nullable, so existing rows hold NULL until PopulateDataSet step 144
                        // copies ActivityAlarmTime into it.
                        sql = "ALTER TABLE [dbo].[Activity] ADD DispatchTime [datetime] NULL";
                    }
                    break;
			}

            if (!string.IsNullOrEmpty(sql))
                ExecuteNonQuery(sql, "AddColumns");

			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}


		/// <summary>
		/// Runs data-only updates over every row of Activity for steps 126, 127 and 144; other
		/// numbers run nothing but are still recorded.
		/// </summary>
		private void PopulateDataSet(int majV, int minV)
		{
			string sql;
			switch(majV * 100 + minV)
			{
                case 1_26:
                    // Marks every existing row closed; the column came from step 125 with default
                    // 0, so later rows start at 0 unless an insert supplies a value.
                    sql = "update Activity set IncidentClosed = 1";
                    ExecuteNonQuery(sql, "PopulateDataSet");
                    break;

				case 1_27:
					// Pads the part of each RunNumber after its first dash to five characters. For
					// 'A-42': posDash 2, LEN 4, charsWanted 2, newSuffix '0000042', RIGHT 5 gives
					// '00042', so the value becomes 'A-00042'. A longer suffix keeps only its last
					// five characters, and a value without a dash is written back unchanged. Rows
					// are numbered by the identity lclIdx so the loop can visit each one by
					// counter; with no rows MAX gives NULL, the loop test is not true and nothing
					// runs.
					sql = @"
						declare @runNumbers table 
						(
							lclIdx int identity,
							idx int,
							runNumber nvarchar(50)
						)

						insert into @runNumbers (idx, runNumber) select idx, RunNumber from Activity	

						declare @loopCtr int
						declare @loopLimit int

						select @loopLimit = MAX(lclIdx) from @runNumbers
						select @loopCtr = 0

						declare @origNumber nvarchar(50)
						declare @origIndex int
						declare @posDash int
						declare @charsWanted int
						declare @newSuffix nvarchar(50)

						while (@loopCtr < @loopLimit)
						begin
							select @loopCtr = @loopCtr + 1
							select @origNumber = runNumber, @origIndex = idx from @runNumbers where lclIdx = @loopCtr
							select @posDash = charindex('-', @origNumber)
							if (@posDash > 0)
							begin
								select @charsWanted = LEN(@origNumber) - @posDash
								select @newSuffix = '00000' + RIGHT(@origNumber, @charsWanted)
								UPDATE Activity set runNumber = LEFT(@origNumber, @posDash) + RIGHT(@newSuffix, 5) where idx = @origIndex
							end
							else
							begin
								update Activity set RunNumber = @origNumber where idx = @origIndex
							end
						end
						";
					ExecuteNonQuery(sql, "PopulateDataSet");
					break;

                case 144:
                    // Copies the alarm time into DispatchTime, added by step 143, for every row.
                    sql = "Update Activity set DispatchTime = ActivityAlarmTime";
                    ExecuteNonQuery(sql, "PopulateDataSet");
                    break;
			}

			// Recorded after the switch, so a number with no case still counts as applied.
			SetVersionInfo(entityType, entityName, majV, minV);
		}


		/// <summary>
		/// Builds the original table in one batch, with its clustered primary key, a foreign key to
		/// ActivityTypes and defaults for ReportLocked, RunNumber and notificationMethod, then
		/// records the given version (1.0 when called from Execute).
		/// </summary>
		private void CreateTable( int majorVersion, int minorVersion)
		{
		    // The foreign key references ActivityTypes.idx, so that table has to exist before this
		    // batch runs; entityType and entityName are concatenated into the CREATE line.
		    string sql = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE " + entityType + " [dbo].[" + entityName + @"](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[ActivityType] [int] NOT NULL,
					[DispatchStation1] [bit] NULL,
					[DispatchStation2] [bit] NULL,
					[DispatchStation3] [bit] NULL,
					[ActivityAlarmTime] [datetime] NULL,
					[ActivityReason] [nvarchar](200) NULL,
					[ActivityAddress] [nvarchar](200) NULL,
					[ActivityCity] [nvarchar](50) NULL,
					[ActivityState] [nvarchar](2) NULL,
					[ActivityZip] [int] NULL,
					[Census] [nchar](10) NULL,
					[OccupantNameLast] [nvarchar](50) NULL,
					[OccupantNameFirst] [nvarchar](50) NULL,
					[OccupantPhone] [nvarchar](15) NULL,
					[OwnerName] [nvarchar](50) NULL,
					[OwnerAddress] [nvarchar](200) NULL,
					[OwnerCity] [nvarchar](50) NULL,
					[OwnerState] [nvarchar](2) NULL,
					[OwnerZip] [int] NULL,
					[PropertyLossValue] [money] NULL,
					[PropertyContentValue] [money] NULL,
					[BldgSize_StoriesAtAboveGrade] [int] NULL,
					[BldgSize_StoriesBelowGrade] [int] NULL,
					[FireOrigin_Spread] [nvarchar](max) NULL,
					[BldgSize_MainFloorSize] [int] NULL,
					[ReportCompletedBy] [nvarchar](50) NULL,
					[CommandingOfficer] [nvarchar](50) NULL,
					[Chief] [nvarchar](50) NULL,
					[ReportLocked] [bit] NOT NULL,
					[call911] [bit] NULL,
					[station1] [bit] NULL,
					[station2] [bit] NULL,
					[station3] [bit] NULL,
					[radioOperator] [nvarchar](50) NULL,
					[recvdBy] [nvarchar](50) NULL,
					[mutualAidTo] [nvarchar](200) NULL,
					[mutualAidRecvd1] [nvarchar](200) NULL,
					[mutualAidRecvd2] [nvarchar](200) NULL,
					[mutualAidRecvd3] [nvarchar](200) NULL,
					[mutualAidRecvd4] [nvarchar](200) NULL,
					[mutualAidRecvd5] [nvarchar](200) NULL,
					[mutualAidRecvd6] [nvarchar](200) NULL,
					[mabasBox] [nvarchar](50) NULL,
					[mabasAlarmNo] [nvarchar](50) NULL,
					[fire10_74] [datetime] NULL,
					[chaplain] [nvarchar](50) NULL,
					[chaplain108] [datetime] NULL,
					[chaplain1023] [datetime] NULL,
					[elecName] [nvarchar](50) NULL,
					[elec108] [datetime] NULL,
					[elec1023] [datetime] NULL,
					[gasName] [nvarchar](50) NULL,
					[gas108] [datetime] NULL,
					[gas1023] [datetime] NULL,
					[waterName] [nvarchar](50) NULL,
					[water108] [datetime] NULL,
					[water1023] [datetime] NULL,
					[otherName] [nvarchar](50) NULL,
					[other108] [datetime] NULL,
					[other1023] [datetime] NULL,
					[policeName] [nvarchar](50) NULL,
					[police108] [datetime] NULL,
					[police1023] [datetime] NULL,
					[county108] [datetime] NULL,
					[county1023] [datetime] NULL,
					[state108] [datetime] NULL,
					[state1023] [datetime] NULL,
					[helo1Name] [nvarchar](50) NULL,
					[helo1108] [datetime] NULL,
					[helo11023] [datetime] NULL,
					[helo11019] [datetime] NULL,
					[helo11096] [datetime] NULL,
					[helo2Name] [nvarchar](50) NULL,
					[helo2108] [datetime] NULL,
					[helo21023] [datetime] NULL,
					[helo21019] [datetime] NULL,
					[helo21096] [datetime] NULL,
					[KnoxBoxLoc] [nvarchar](200) NULL,
					[CallbackNum] [nvarchar](200) NULL,
					[KeyHolder] [nvarchar](200) NULL,
					[countyName] [nvarchar](200) NULL,
					[stateName] [nvarchar](200) NULL,
					[newsPaperDesc] [nvarchar](50) NULL,
					[RunNumber] [nvarchar](50) NOT NULL,
					[notificationMethod] [nvarchar](50) NOT NULL,
				 CONSTRAINT [PK_Activity] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				ALTER TABLE [dbo].[Activity]  WITH CHECK ADD  CONSTRAINT [FK_Activity_ActivityTypes] FOREIGN KEY([ActivityType])
				REFERENCES [dbo].[ActivityTypes] ([idx])
				ALTER TABLE [dbo].[Activity] CHECK CONSTRAINT [FK_Activity_ActivityTypes]
				ALTER TABLE [dbo].[Activity] ADD  CONSTRAINT [DF_Activity_ReportLocked]  DEFAULT ((0)) FOR [ReportLocked]
				ALTER TABLE [dbo].[Activity] ADD  CONSTRAINT [DF_Activity_RunNumber]  DEFAULT (N'Unassigned') FOR [RunNumber]
				ALTER TABLE [dbo].[Activity] ADD  CONSTRAINT [DF_Activity_notificationMethod]  DEFAULT (N'') FOR [notificationMethod]
				";
			ExecuteNonQuery(sql, "CreateTable");
			
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
    }
}
