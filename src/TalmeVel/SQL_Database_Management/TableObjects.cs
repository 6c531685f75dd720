/*
 * Each table class creates, keys and seeds one SQL Server table through the SqlDbMgmt base. The
 * two-argument Execute usually calls Prepare, creates the table at version 1.0 when
 * CheckTableExists reports it missing, and reads its schema. The three-argument Execute takes a
 * change number, splits it into major = n / 100 and minor = n % 100, and runs the matching step
 * only when CheckForUpdate returns false for that version. Each step switches on the same
 * major*100+minor number and records its version with SetVersionInfo. Some classes leave the
 * two-argument Execute empty and create their table only for change number 100.
 */
using System.Data;
using System.Data.SqlClient;
namespace TalmeVel.SQL_Database_Management
{
	/// <summary>
	/// Summary description for tblHistPatientInfo.
	/// </summary>
	class tblHistPatientInfo : TalmeVel.SQL_Database_Management.SqlDbMgmt
	{
        /// <summary>
        /// These two strings identify the table to the base helpers; entityName also names the
        /// table in TestKeyOrIndexExists calls.
        /// </summary>
        private string entityName = "HistPatientInfo";
        private string entityType = "Table";

		public tblHistPatientInfo() { }

		public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			// Only a missing table is created, and at version 1.0; an existing table is left as is
			// here and is upgraded through the change-numbered overload.
			if (!CheckTableExists(entityName))
				CreateTable(1, 0);
			GetTableSchema(entityName);
		}

		public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
            FillRoutinesTable(true);
            GetTableSchema(entityName);
            // A change number encodes a version as major*100+minor, so 101 gives majV 1 and minV
            // 1.
            int majV = changeNumber / 100;
            int minV = changeNumber % 100;

            // Only 101 does work for this table, and only when CheckForUpdate returns false for
            // version 1.1.
            if (changeNumber == 101 && !CheckForUpdate(entityType, entityName, majV, minV))
                ManageKeysAndIndices(majV, minV);
        }

		private void ModifyData(int majorVersion, int minorVersion)
		{
		}

		private void CreateRequiredRecords(int majorVersion, int minorVersion)
		{
		}

		private void EncryptPatientNames(int majorVersion, int minorVersion)
		{
		}

		private void ManageKeysAndIndices(int majorVersion, int minorVersion)
		{
			string cmd = "";
			// The change number is rebuilt from the version so the switch uses the same numbering
			// as Execute; an unlisted version leaves cmd empty.
			int chgNum = (majorVersion * 100) + minorVersion;
			switch (chgNum)
			{
				case 101:   // Going to version 1.1
					// Testing for the index first lets this step run again without trying to
					// create a duplicate; if it exists, cmd stays empty and only the version is
					// recorded.
					if (!TestKeyOrIndexExists(entityName, "IX_HistPatientInfo_1"))
						cmd = "CREATE NONCLUSTERED INDEX IX_HistPatientInfo_1 ON HistPatientInfo(ActivityIdx DESC)";
					break;
			}
			if (!string.IsNullOrEmpty(cmd))
				ExecuteNonQuery(cmd, "ManageKeysAndIndices");
			// The version is written here even when no command ran.
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		private void DropColumns(System.Data.DataTable tableSchema, int majorVersion, int minorVersion)
		{
		}

		private void AddColumns(System.Data.DataTable tableSchema, int majorVersion, int minorVersion)
		{
		}

		private void CreateTable(int majorVersion, int minorVersion)
		{
			// The personal fields are varbinary(2048), so they hold binary values rather than
			// text. Most remaining columns default to '' or 0, so inserts may omit them. idx has
			// no IDENTITY, so every insert must supply it.
			string createStmt = @"
				CREATE TABLE [dbo].[HistPatientInfo](
					[idx] [int] NOT NULL,
					[ActivityIdx] [int] NOT NULL,
					[FirstName] [varbinary](2048) NULL,
					[MiddleInitial] [varbinary](2048) NULL,
					[LastName] [varbinary](2048) NULL,
					[Address] [varbinary](2048) NULL,
					[City] [varbinary](2048) NULL,
					[State] [varbinary](2048) NULL,
					[Zip] [varbinary](2048) NULL,
					[Phone] [varbinary](2048) NULL,
					[Birth] [varbinary](2048) NULL,
					[Vehicle] [nvarchar](10) NOT NULL DEFAULT (''),
					[needsReview] [bit] NOT NULL DEFAULT ((0)),
					[diagnosis] [nvarchar](1024) NOT NULL DEFAULT (''),
					[issues] [nvarchar](1024) NOT NULL DEFAULT (''),
					[patientAcceptance] [int] NOT NULL DEFAULT ((0)),
					[ptSubType] [nvarchar](200) NOT NULL DEFAULT (''),
					[ptType] [int] NOT NULL DEFAULT ((0)),
					[recPhysician] [nvarchar](200) NOT NULL DEFAULT (''),
					[recUnit] [nvarchar](200) NOT NULL DEFAULT (''),
					[refFacility] [nvarchar](200) NOT NULL DEFAULT (''),
					[refPhysician] [nvarchar](200) NOT NULL DEFAULT (''),
					[transportTeam] [nvarchar](200) NOT NULL DEFAULT (''),
					[TransportType] [int] NOT NULL DEFAULT ((0)),
					[FacNum] [nvarchar](100) NOT NULL DEFAULT (''),
					[Acceptance] [nvarchar](200) NOT NULL DEFAULT (''),
				 CONSTRAINT [PK_HistPatientInfo] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
				) ON [PRIMARY]
				";
			ExecuteNonQuery(createStmt, "CreateTable");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}



	/// <summary>
	/// Summary description for tblHistReactData.
	/// </summary>
	class tblHistReactData : TalmeVel.SQL_Database_Management.SqlDbMgmt
	{
        private string entityName = "HistReactData";
        private string entityType = "Table";

		public tblHistReactData() { }

		public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			if (!CheckTableExists(entityName))
				CreateTable(1, 0);
			GetTableSchema(entityName);
		}

		public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
            int majV = changeNumber / 100;
            int minV = changeNumber % 100;
            // Both 101 and 102 pass straight to ManageKeysAndIndices, so one call applies only the
            // step for that number, not any earlier one.
            if (changeNumber == 101 || changeNumber == 102)
            {
                if (!CheckForUpdate(entityType, entityName, majV, minV))
                    ManageKeysAndIndices(majV, minV);
            }
        }

		private void ManageKeysAndIndices(int majorVersion, int minorVersion)
		{
			string cmd = "";
			int chgNum = (majorVersion * 100) + minorVersion;
			switch (chgNum)
			{
				case 101:   // Going to version 1.1
					// SELECT INTO in CreateTable copies columns but not keys, so the clustered
					// primary key on idx is added here as step 1.1.
					if (!TestKeyOrIndexExists(entityName, "PK_HistReactData"))
						cmd = "ALTER TABLE " + entityName + " ADD CONSTRAINT PK_HistReactData PRIMARY KEY CLUSTERED (idx)";
					break;
				case 102:				// Going to version 1.2
					if (!TestKeyOrIndexExists(entityName, "IX_HistReactData_1"))
						cmd = "CREATE NONCLUSTERED INDEX IX_HistReactData_1 ON HistReactData(eventIdx)";
					break;
			}
			if (!string.IsNullOrEmpty(cmd))
				ExecuteNonQuery(cmd, "ManageKeysAndIndices");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

		private void CreateTable(int majorVersion, int minorVersion)
		{
			// The table is cloned from ReactData: SELECT TOP 1 INTO copies the column layout
			// together with one row, and TRUNCATE removes that row, leaving an empty table of the
			// same shape. The INFORMATION_SCHEMA guard makes the batch do nothing when
			// HistReactData already exists. ReactData must already exist for the copy to work.
			string createStmt = @"
                if not exists(Select * from INFORMATION_SCHEMA.TABLES where TABLE_NAME = N'HistReactData')
                begin
                    select top 1 * into HistReactData from ReactData
                    truncate table HistReactData
                end
                ";

			ExecuteNonQuery(createStmt, "CreateTable");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}

	/// <summary>
	/// Summary description for tblIncidentIntermediateMessages.
	/// </summary>
	class tblIncidentIntermediateMessages : TalmeVel.SQL_Database_Management.SqlDbMgmt
	{
        private string entityName = "IncidentIntermediateMessages";
        private string entityType = "Table";

		public tblIncidentIntermediateMessages() { }

		public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
		{
		}

		public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary, int changeNumber)
		{
            // This table is handled only when isPrimary is true; otherwise the call does nothing.
            if (isPrimary)
            {
                Prepare(conn, false);
                // The table is created only for change 100, so the steps for 101 and 102 expect it
                // to be there already.
                if (changeNumber == 100 && !CheckTableExists(entityName))
                {
                    CreateTable(1, 0);
                }
                GetTableSchema(entityName);
                FillRoutinesTable(true);
                // 101 adds the key and 102 seeds rows; each step runs only when CheckForUpdate
                // returns false for its own version.
                switch (changeNumber)
                {
                    case 101:
                        if (!CheckForUpdate(entityType, entityName, 1, 1))
                            ManageKeysAndIndices(1, 1);
                        break;
                    case 102:
                        if (!CheckForUpdate(entityType, entityName, 1, 2))
                            PopulateDataSet(1, 2);
                        break;
                }
            }
        }

		private void ManageKeysAndIndices(int majorVersion, int minorVersion)
		{
			string cmd = "";
			int chgNum = (majorVersion * 100) + minorVersion;
			switch (chgNum)
            {
				case 101:				// Going to version 1.1
					if (!TestKeyOrIndexExists(entityName, "PK_IncidentIntermediateMessages"))
						cmd = "ALTER TABLE " + entityName + " ADD CONSTRAINT PK_IncidentIntermediateMessages PRIMARY KEY CLUSTERED (Id)";
					break;
			}
			// The version is recorded only when a command ran, so if the key already exists, 1.1
			// is not written and CheckForUpdate is asked again on the next 101.
			if (!string.IsNullOrEmpty(cmd))
            {
                ExecuteNonQuery(cmd, "ManageKeysAndIndices");
                SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
            }
        }

		private void AddColumns(System.Data.DataTable tableSchema, int majorVersion, int minorVersion)
		{
		}

		private void CreateTable(int majorVersion, int minorVersion)
		{
			// Id is IDENTITY but no primary key is declared here; step 1.1 adds it. The SET
			// options come before CREATE TABLE so that they apply to it.
			string createStmt = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[IncidentIntermediateMessages](
					[Id] [int] IDENTITY(1,1) NOT NULL,
					[MenuText] [varchar](200) NOT NULL,
					[MessageToSend] [varchar](500) NOT NULL
				) ON [PRIMARY]
				";
			ExecuteNonQuery(createStmt, "CreateTable");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		private void PopulateDataSet(int majV, int minV)
		{
			string cmndStr;
			// Only version 1.2 seeds data; any other version inserts nothing and records no
			// version.
			int chgNum = majV * 100 + minV;
			switch (chgNum)
			{
				case 102:				// Going to version 1.2
					// Each insert is a separate command, and SetVersionInfo follows the last one,
					// so the version is written only after all three have run.
					cmndStr = "insert into IncidentIntermediateMessages (MenuText, MessageToSend) values ('Handled by units on scene', 'Units on scene will manage the incident.  All other units stand down.')";
					ExecuteNonQuery(cmndStr, "PopulateDataSet");
					cmndStr = "insert into IncidentIntermediateMessages (MenuText, MessageToSend) values ('Handled by Chief', 'Chief will manage this call - stand down')";
					ExecuteNonQuery(cmndStr, "PopulateDataSet");
					cmndStr = "insert into IncidentIntermediateMessages (MenuText, MessageToSend) values ('Call Cancelled', 'This incident has been cancelled per Command')";
					ExecuteNonQuery(cmndStr, "PopulateDataSet");
					SetVersionInfo(entityType, entityName, majV, minV);
					break;
			}
		}
	}

	/// <summary>
	/// Summary description for tblMemberXML.
	/// </summary>
	class tblMemberXML : TalmeVel.SQL_Database_Management.SqlDbMgmt
	{
        private string entityName = "MemberXML";
        private string entityType = "Table";

		public tblMemberXML() { }

		public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			if (!CheckTableExists(entityName))
				CreateTable(1, 0);
			GetTableSchema(entityName);
		}

		public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			// The change-numbered path only prepares and loads the routines table; MemberXML has
			// no versioned steps.
			FillRoutinesTable(true);
		}

		private void AddColumns(System.Data.DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string cmdStr = "";
			if (!string.IsNullOrEmpty(cmdStr))
			{
				ExecuteNonQuery(cmdStr, "AddColumns");
                SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
            }
        }

		private void CreateTable(int majorVersion, int minorVersion)
		{
			// The primary key is declared inline here, unlike the tables keyed later by step 1.1.
			// The varchar(max) column is why TEXTIMAGE_ON [PRIMARY] is given.
			string createStmt = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[MemberXML](
					[idx] [bigint] IDENTITY(1,1) NOT NULL,
					[memberIdx] [bigint] NOT NULL,
					[xmlData] [varchar](max) NOT NULL,
				 CONSTRAINT [PK_MemberXML] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
				) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
				";
			ExecuteNonQuery(createStmt, "CreateTable");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
	}


	/// <summary>
	/// Summary description for tblPatientAcceptance.
	/// </summary>
	class tblPatientAcceptance : TalmeVel.SQL_Database_Management.SqlDbMgmt
	{
        private string entityName = "PatientAcceptance";
        private string entityType = "Table";

		public tblPatientAcceptance() { }

		public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
		{
        }

		public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			// As in IncidentIntermediateMessages, only change 100 creates the table, but here the
			// steps run whatever the value of isPrimary.
			if (changeNumber == 100 && !CheckTableExists(entityName))
			{
				CreateTable(1, 0);
			}
			GetTableSchema(entityName);
			FillRoutinesTable(true);
			switch (changeNumber)
			{
				case 101:
					if (!CheckForUpdate(entityType, entityName, 1, 1))
						ManageKeysAndIndices(1, 1);
					break;
				case 102:
					if (!CheckForUpdate(entityType, entityName, 1, 2))
						PopulateDataSet(1, 2);
					break;
			}
		}

		private void ManageKeysAndIndices(int majorVersion, int minorVersion)
		{
			string cmd = "";
			int chgNum = (majorVersion * 100) + minorVersion;
			switch (chgNum)
			{
				case 101:				// Going to version 1.1
					if (!TestKeyOrIndexExists(entityName, "PK_PatientAcceptance"))
						cmd = "ALTER TABLE " + entityName + " ADD CONSTRAINT PK_PatientAcceptance PRIMARY KEY CLUSTERED (Id)";
					break;
			}
			// Version 1.1 is written only when the key was actually added by this call.
			if (!string.IsNullOrEmpty(cmd))
			{
				ExecuteNonQuery(cmd, "ManageKeysAndIndices");
				SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
			}
		}

		private void AddColumns(System.Data.DataTable tableSchema, int majorVersion, int minorVersion)
		{
		}

		private void CreateTable(int majorVersion, int minorVersion)
		{
			string createStmt = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[PatientAcceptance](
					[Id] [int] IDENTITY(1,1) NOT NULL,
					[Acceptance] [varchar](200) NOT NULL,
				) ON [PRIMARY]
				";
			ExecuteNonQuery(createStmt, "CreateTable");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		private void PopulateDataSet(int majV, int minV)
		{
			string cmndStr;
			// Six rows are seeded for 1.2. Into an empty table with IDENTITY(1,1) they take Ids in
			// insertion order, so 'Transfer' gets Id 1 and 'Unknown' gets Id 6.
			int chgNum = majV * 100 + minV;
			switch (chgNum)
			{
				case 102:				// Going to version 1.2
					cmndStr = "insert into PatientAcceptance (Acceptance) values ('Transfer')";
					ExecuteNonQuery(cmndStr, "PopulateDataSet");
					cmndStr = "insert into PatientAcceptance (Acceptance) values ('Phone Consult')";
					ExecuteNonQuery(cmndStr, "PopulateDataSet");
					cmndStr = "insert into PatientAcceptance (Acceptance) values ('Pt not Transferred - Physician')";
					ExecuteNonQuery(cmndStr, "PopulateDataSet");
					cmndStr = "insert into PatientAcceptance (Acceptance) values ('Pt not Transferred - Patient')";
					ExecuteNonQuery(cmndStr, "PopulateDataSet");
					cmndStr = "insert into PatientAcceptance (Acceptance) values ('No Beds Available')";
					ExecuteNonQuery(cmndStr, "PopulateDataSet");
					cmndStr = "insert into PatientAcceptance (Acceptance) values ('Unknown')";
					ExecuteNonQuery(cmndStr, "PopulateDataSet");
					SetVersionInfo(entityType, entityName, majV, minV);
					break;
			}
		}
	}

	/// <summary>
	/// Summary description for tblStationGeoFence.
	/// </summary>
	class tblStationGeoFence : TalmeVel.SQL_Database_Management.SqlDbMgmt
	{
		private string entityName = "StationGeoFence";
		private string entityType = "Table";

		public tblStationGeoFence() { }

		public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			if (!CheckTableExists(entityName))
				CreateTable(1, 0);
			GetTableSchema(entityName);
		}

		public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			GetTableSchema(entityName);
			// No change number has work for this table; the switch matches only 0 and does nothing
			// for it.
			switch (changeNumber)
			{
				case 0:
					break;
			}
		}

		private void AddColumns(System.Data.DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string cmdStr = "";
			if (!string.IsNullOrEmpty(cmdStr))
			{
				ExecuteNonQuery(cmdStr, "AddColumns");
				SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
			}
		}

		private void CreateTable(int majorVersion, int minorVersion)
		{
			// Lat and Lng are nvarchar(50), so coordinates are stored as text.
			string createStmt = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[StationGeoFence](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[StationNum] [int] NOT NULL,
					[Lat] [nvarchar](50) NOT NULL,
					[Lng] [nvarchar](50) NOT NULL
				 CONSTRAINT [PK_StationGeoFence] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				";
			ExecuteNonQuery(createStmt, "CreateTable");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		private void PopulateDataSet(int majV, int minV)
		{
		}
	}

	/// <summary>
	/// Summary description for tblTransportTeam.
	/// </summary>
	class tblTransportTeam : TalmeVel.SQL_Database_Management.SqlDbMgmt
	{
        private string entityName = "TransportTeam";
        private string entityType = "Table";

		public tblTransportTeam() { }

		public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
		{
		}

		public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			// The same pattern as PatientAcceptance: change 100 creates the table, 101 adds the
			// key and 102 seeds rows.
			if (changeNumber == 100 && !CheckTableExists(entityName))
			{
				CreateTable(1, 0);
			}
			GetTableSchema(entityName);
			FillRoutinesTable(true);
			switch (changeNumber)
			{
				case 101:
					if (!CheckForUpdate(entityType, entityName, 1, 1))
						ManageKeysAndIndices(1, 1);
					break;
				case 102:
					if (!CheckForUpdate(entityType, entityName, 1, 2))
						PopulateDataSet(1, 2);
					break;
			}
		}

		private void ManageKeysAndIndices(int majorVersion, int minorVersion)
		{
			string cmd = "";
			int chgNum = (majorVersion * 100) + minorVersion;
			switch (chgNum)
			{
				case 101:				// Going to version 1.1
					if (!TestKeyOrIndexExists(entityName, "PK_TransportTeam"))
						cmd = "ALTER TABLE " + entityName + " ADD CONSTRAINT PK_TransportTeam PRIMARY KEY CLUSTERED (Id)";
					break;
			}
			if (!string.IsNullOrEmpty(cmd))
			{
				ExecuteNonQuery(cmd, "ManageKeysAndIndices");
				SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
			}
		}

		private void AddColumns(System.Data.DataTable tableSchema, int majorVersion, int minorVersion)
		{
		}

		private void CreateTable(int majorVersion, int minorVersion)
		{
			string createStmt = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[TransportTeam](
					[Id] [int] IDENTITY(1,1) NOT NULL,
					[Team] [varchar](200) NOT NULL,
				) ON [PRIMARY]
				";
			ExecuteNonQuery(createStmt, "CreateTable");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		private void PopulateDataSet(int majV, int minV)
		{
			string cmndStr;
			// Seven rows are seeded; into an empty table 'ATS' gets Id 1 and 'Torvovel Fire' gets
			// Id 7.
			int chgNum = majV * 100 + minV;
			switch (chgNum)
			{
				case 102:				// Going to version 1.2
					cmndStr = "insert into TransportTeam (Team) values ('ATS')";
					ExecuteNonQuery(cmndStr, "PopulateDataSet");
					cmndStr = "insert into TransportTeam (Team) values ('MFM')";
					ExecuteNonQuery(cmndStr, "PopulateDataSet");
					cmndStr = "insert into TransportTeam (Team) values ('NICU')";
					ExecuteNonQuery(cmndStr, "PopulateDataSet");
					cmndStr = "insert into TransportTeam (Team) values ('Other')";
					ExecuteNonQuery(cmndStr, "PopulateDataSet");
					cmndStr = "insert into TransportTeam (Team) values ('REACT Flight')";
					ExecuteNonQuery(cmndStr, "PopulateDataSet");
					cmndStr = "insert into TransportTeam (Team) values ('Referrer')";
					ExecuteNonQuery(cmndStr, "PopulateDataSet");
					cmndStr = "insert into TransportTeam (Team) values ('Torvovel Fire')";
					ExecuteNonQuery(cmndStr, "PopulateDataSet");
					SetVersionInfo(entityType, entityName, majV, minV);
					break;
			}
		}
	}

	/// <summary>
	/// StartUpInfo is created at version 1.0 by the two-argument Execute; the change-numbered path
	/// only prepares and loads the routines table.
	/// </summary>
	class tblStartUpInfo: TalmeVel.SQL_Database_Management.SqlDbMgmt
    {
        private string entityName = "StartUpInfo";
        private string entityType = "Table";

        public tblStartUpInfo() { }

        public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);
            if (!CheckTableExists(entityName))
                CreateTable(1, 0);
            GetTableSchema(entityName);
        }

        public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }

        private void ManageKeysAndIndices(int majorVersion, int minorVersion)
        {
        }

        private void AddColumns(System.Data.DataTable tableSchema, int majorVersion, int minorVersion)
        {
        }

        private void CreateTable(int majorVersion, int minorVersion)
        {
            // Every column except Id is nullable, so a row can be inserted with any subset of
            // values; no primary key is declared.
            string createStmt = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
                CREATE TABLE dbo.StartUpInfo
	                (
	                Id bigint NOT NULL IDENTITY (1, 1),
	                LastRecord datetime NULL,
	                MachineName varchar(50) NULL,
	                SoundManager bigint NULL,
	                TimedTreeData bigint NULL,
	                QuickUpdateThread bigint NULL,
	                GeoCoder bigint NULL,
	                WxReader bigint NULL,
	                TimedTreeDataTriggerTimer bigint NULL,
	                RequestDelayedClose bigint NULL,
	                TriggerFormLoadCompleted bigint NULL,
	                TotalStartup bigint NULL
	                )  ON [PRIMARY]
                ";
            ExecuteNonQuery(createStmt, "CreateTable");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }

}
