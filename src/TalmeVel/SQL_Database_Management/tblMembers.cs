/*
 * Brings the Members table's schema and seed data up to a recorded version, one numbered step at a
 * time. Each step has a major and minor number, which the helpers fold into one code as
 * major*100+minor to pick the SQL to run; for example, 1 and 6 become 106. Before a step runs,
 * CheckForUpdate is asked whether this entity already has that version. Every step method ends
 * with SetVersionInfo, so a step that has finished is skipped on later runs. The first Execute
 * walks steps 1.0 to 1.11 in order, and the overload taking a change number runs just one later
 * step.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Security;

namespace TalmeVel.SQL_Database_Management
{
	/// <summary>
	/// Gets its Execute overrides and helpers such as Prepare, CheckForUpdate, ExecuteNonQuery and
	/// SetVersionInfo from SqlDbMgmt.
	/// </summary>
	class tblMembers : SqlDbMgmt
	{
		/// <summary>
		/// Key under which version steps are recorded and looked up. The index statement builds its
		/// SQL from this value, while the CREATE and ALTER statements name [dbo].[Members]
		/// directly.
		/// </summary>
		String entityName = "Members";
		/// <summary>
		/// Passed with entityName to CheckForUpdate and SetVersionInfo as the kind of object being
		/// versioned.
		/// </summary>
		String entityType = "Table";

		public tblMembers() { }

		public override void Execute(SqlConnection conn, Boolean isPrimary)
		{
			// The helpers below take no connection argument, so conn reaches them only through
			// this call.
			Prepare(conn, false);

			DataTable tableSchema;   // hold table schema between phases

			// Create table.
			if (!CheckTableExists(entityName))
				CreateTable(1, 0);

			// Check if data has already been entered.
			tableSchema = GetTableSchema(entityName);   
			// tableSchema is read once, after any CreateTable, and is not re-read between steps.
			// Every AddColumns call below therefore tests columns against this snapshot.
			if (!CheckForUpdate(entityType, entityName, 1, 1))
				AddColumns(tableSchema, 1, 1);

			// Steps run in this fixed order on every call. A step already recorded by
			// SetVersionInfo is skipped, so a rerun executes only the steps not yet recorded.
			if (!CheckForUpdate(entityType, entityName, 1, 2))
				PopulateDataSet(1, 2);

			if (!CheckForUpdate(entityType, entityName, 1, 3))
				AddColumns(tableSchema, 1, 3);

			if (!CheckForUpdate(entityType, entityName, 1, 4))
				PopulateDataSet(1, 4);

			// Step 1.5 adds an index through ManageKeysAndIndices rather than adding columns.
			if (!CheckForUpdate(entityType, entityName, 1, 5))
				ManageKeysAndIndices(1, 5);

			if (!CheckForUpdate(entityType, entityName, 1, 6))
				AddColumns(tableSchema, 1, 6);

			if (!CheckForUpdate(entityType, entityName, 1, 7))
				AddColumns(tableSchema, 1, 7);

			if (!CheckForUpdate(entityType, entityName, 1, 8))
				AddColumns(tableSchema, 1, 8);

			if (!CheckForUpdate(entityType, entityName, 1, 9))
				AddColumns(tableSchema, 1, 9);

			if (!CheckForUpdate(entityType, entityName, 1, 10))
				AddColumns(tableSchema, 1, 10);

			// Step 1.11 rewrites FontSize values, so it must come after step 1.9, which adds that
			// column.
			if (!CheckForUpdate(entityType, entityName, 1, 11))
				PopulateDataSet(1, 11);
		}

		/// <summary>
		/// Runs a single step chosen by changeNumber: 112 maps to step 1.12 and 113 to step 1.13.
		/// Any other value reads the schema but runs no step.
		/// </summary>
		public override void Execute(SqlConnection conn, Boolean isPrimary, Int32 changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			DataTable tableSchema;   // hold table schema between phases

			// Check if data has already been entered.
			tableSchema = GetTableSchema(entityName);
			switch (changeNumber) 
			{
				case 112:
					if (!CheckForUpdate(entityType, entityName, 1, 12))
						AddColumns(tableSchema, 1, 12);
					break;
                case 113:
                    if (!CheckForUpdate(entityType, entityName, 1, 13))
                        AddColumns(tableSchema, 1, 13);
                    break;

            }
		}

		private void ManageKeysAndIndices(Int32 majorVersion, Int32 minorVersion)
		{
			String sqlText = "";
			Int32 ver;

			// For example, (1, 5) gives 105, the only code with work here; any other code runs no
			// SQL.
			ver = majorVersion * 100 + minorVersion;
			switch (ver)
			{
				case 105:
					if (!TestKeyOrIndexExists(entityName, "IX_Members_1"))
					{
						sqlText = "CREATE NONCLUSTERED INDEX IX_Members_1 ON " + entityName + "(surname, givenname)";
					}
					break;
			}

			// sqlText stays empty when the index already exists or the code is not 105. The
			// version is still recorded below in both cases, so the step is not tried again.
			if (!String.IsNullOrEmpty(sqlText))
				ExecuteNonQuery(sqlText, "ManageKeysAndIndices");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		private  void AddColumns(DataTable tableSchema, Int32 majorVersion, Int32 minorVersion)
		{
			String sqlText = "";
			Int32 ver;
			Boolean update = false;

			// For example, (1, 10) gives 110, which adds Volume. A code without a case runs no SQL
			// but is still recorded as done.
			ver = majorVersion * 100 + minorVersion;
			switch (ver)
			{
				case 103:
					// Each column is checked against the schema snapshot passed in, so a column
					// that is already present is skipped rather than added a second time.
					if (!TestColumnExists(tableSchema, "WantFireCall"))
					{
						update = true;
						sqlText = "ALTER TABLE [dbo].[Members] ADD WantFireCall [bit] NOT NULL default 0";
						ExecuteNonQuery(sqlText, "AddColumns");
					}
					if (!TestColumnExists(tableSchema, "WantMedCall"))
					{
						update = true;
						sqlText = "ALTER TABLE [dbo].[Members] ADD WantMedCall [bit] NOT NULL default 0";
						ExecuteNonQuery(sqlText, "AddColumns");
					}

					if (!TestColumnExists(tableSchema, "WantPoliceCall"))
					{
						sqlText = "ALTER TABLE [dbo].[Members] ADD WantPoliceCall [bit] NOT NULL default 0";
						ExecuteNonQuery(sqlText, "AddColumns");
					}
					
					// update is set only when WantFireCall or WantMedCall was added in this pass,
					// so the backfill from callNotification happens when those flags first appear.
					// Adding WantPoliceCall alone does not trigger it.
					if (update)
					{
						// Rows with callNotification = 1 get both new flags set to 1; all other
						// rows keep the column default of 0.
						sqlText = "UPDATE [dbo].[Members] set WantFireCall = 1, WantMedCall = 1 where callNotification = 1";
						ExecuteNonQuery(sqlText, "AddColumns");
					}
					break;

				case 106:
					if (!TestColumnExists(tableSchema, "WantSelectiveCalls"))
					{
						sqlText = "ALTER TABLE [dbo].[Members] ADD WantSelectiveCalls [bit] NOT NULL default 0";
						ExecuteNonQuery(sqlText, "AddColumns");
					}
					break;

				case 107:
					if (!TestColumnExists(tableSchema, "RoloEdit"))
					{
						sqlText = "ALTER TABLE [dbo].[Members] ADD RoloEdit [bit] NOT NULL default 0";
						ExecuteNonQuery(sqlText, "AddColumns");
					}
					break;

				case 108:
					if (!TestColumnExists(tableSchema, "Code60"))
					{
						sqlText = "ALTER TABLE [dbo].[Members] ADD Code60 [bit] NOT NULL default 0";
						ExecuteNonQuery(sqlText, "AddColumns");
					}
					break;

				case 109:
					if (!TestColumnExists(tableSchema, "FontSize"))
					{
						// Because the column is NOT NULL with a default, existing rows get 8.5
						// when it is added. Step 1.11 later rewrites one specific value.
						sqlText = "ALTER TABLE [dbo].[Members] ADD FontSize [float] NOT NULL default 8.5";
						ExecuteNonQuery(sqlText, "AddColumns");
					}
					break;

				case 110:
					if (!TestColumnExists(tableSchema, "Volume"))
					{
						sqlText = "ALTER TABLE [dbo].[Members] ADD Volume [int] NOT NULL default 50";
						ExecuteNonQuery(sqlText, "AddColumns");
					}
					break;

				case 112:
					if (!TestColumnExists(tableSchema, "Skin"))
					{
						sqlText = "ALTER TABLE [dbo].[Members] ADD Skin [int] NOT NULL default 0";
						ExecuteNonQuery(sqlText, "AddColumns");
					}
					break;


                case 113:
                    if (!TestColumnExists(tableSchema, "Initials"))
                    {
                        // The empty-string default lets this NOT NULL column be added to a table
                        // that already holds rows.
                        sqlText = "ALTER TABLE [dbo].[Members] ADD Initials [nvarchar](10) NOT NULL default ''";
                        ExecuteNonQuery(sqlText, "AddColumns");
                    }
                    break;

            }
			// The version is recorded whatever the switch did, including when every column already
			// existed.
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		/// <summary>
		/// The default constraint names keep their BRAMEDORShiftMembers prefix. Any later drop or
		/// alter statement must use these exact names.
		/// </summary>
		private void CreateTable(Int32 majorVersion, Int32 minorVersion)
		{
			// Create Table.
			String sqlText = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[Members](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[loginName] [nvarchar](100) NOT NULL,
					[password] [nvarchar](50) NOT NULL,
					[Surname] [nvarchar](50) NOT NULL,
					[GivenName] [nvarchar](50) NOT NULL,
					[emailAddress] [nvarchar](100) NOT NULL,
					[notificationAddress] [nvarchar](100) NULL,
					[Active] [int] NOT NULL,
					[role] [int] NOT NULL,
					[lastEmail] [datetime] NULL,
					[lastPeriod] [int] NOT NULL,
					[numEmailThisPeriod] [int] NOT NULL,
					[Duty Officer] [bit] NOT NULL,
					[Shift Officer] [bit] NOT NULL,
					[Apparatus Engineer] [bit] NOT NULL,
					[Mini-pumper Operator] [bit] NOT NULL,
					[EMS Driver] [bit] NOT NULL,
					[Fire Fighter] [bit] NOT NULL,
					[callNotification] [bit] NOT NULL,
					[wantAmboData] [bit] NOT NULL,
					[wantEMTDrvrReq] [bit] NOT NULL,
					[wantMedicReq] [bit] NOT NULL,
					[wantOperReq] [bit] NOT NULL,
					[disableAllNotifications] [bit] NOT NULL,
					[wantFirefighterReq] [bit] NOT NULL,
				 CONSTRAINT [PK_BRAMEDORShiftMembers] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				ALTER TABLE [dbo].[Members] ADD  CONSTRAINT [DF_BRAMEDORShiftMembers_password]  DEFAULT (N'firefighter1') FOR [password]
				ALTER TABLE [dbo].[Members] ADD  CONSTRAINT [DF_BRAMEDORShiftMembers_emailAddress]  DEFAULT (N'') FOR [emailAddress]
				ALTER TABLE [dbo].[Members] ADD  CONSTRAINT [DF_BRAMEDORShiftMembers_Active]  DEFAULT ((1)) FOR [Active]
				ALTER TABLE [dbo].[Members] ADD  CONSTRAINT [DF_BRAMEDORShiftMembers_role]  DEFAULT ((2)) FOR [role]
				ALTER TABLE [dbo].[Members] ADD  CONSTRAINT [DF_BRAMEDORShiftMembers_lastPeriod]  DEFAULT ((0)) FOR [lastPeriod]
				ALTER TABLE [dbo].[Members] ADD  CONSTRAINT [DF_BRAMEDORShiftMembers_numEmailThisPeriod]  DEFAULT ((0)) FOR [numEmailThisPeriod]
				ALTER TABLE [dbo].[Members] ADD  CONSTRAINT [DF_BRAMEDORShiftMembers_DutyOfficer]  DEFAULT ((0)) FOR [Duty Officer]
				ALTER TABLE [dbo].[Members] ADD  CONSTRAINT [DF_BRAMEDORShiftMembers_ShiftOfficer]  DEFAULT ((0)) FOR [Shift Officer]
				ALTER TABLE [dbo].[Members] ADD  CONSTRAINT [DF_BRAMEDORShiftMembers_Engineer]  DEFAULT ((0)) FOR [Apparatus Engineer]
				ALTER TABLE [dbo].[Members] ADD  CONSTRAINT [DF_BRAMEDORShiftMembers_Mini-pumper Operator]  DEFAULT ((0)) FOR [Mini-pumper Operator]
				ALTER TABLE [dbo].[Members] ADD  CONSTRAINT [DF_BRAMEDORShiftMembers_EMS Driver]  DEFAULT ((0)) FOR [EMS Driver]
				ALTER TABLE [dbo].[Members] ADD  CONSTRAINT [DF_BRAMEDORShiftMembers_Fire Fighter]  DEFAULT ((0)) FOR [Fire Fighter]
				ALTER TABLE [dbo].[Members] ADD  CONSTRAINT [DF_Members_callNotification]  DEFAULT ((0)) FOR [callNotification]
				ALTER TABLE [dbo].[Members] ADD  CONSTRAINT [DF_Members_wantAmboData]  DEFAULT ((0)) FOR [wantAmboData]
				ALTER TABLE [dbo].[Members] ADD  CONSTRAINT [DF_Members_wantEMTDrvrReq]  DEFAULT ((0)) FOR [wantEMTDrvrReq]
				ALTER TABLE [dbo].[Members] ADD  CONSTRAINT [DF_Members_wantMedicReq]  DEFAULT ((0)) FOR [wantMedicReq]
				ALTER TABLE [dbo].[Members] ADD  CONSTRAINT [DF_Members_wantOperReq]  DEFAULT ((0)) FOR [wantOperReq]
				ALTER TABLE [dbo].[Members] ADD  CONSTRAINT [DF_Members_disableAllNotifications]  DEFAULT ((0)) FOR [disableAllNotifications]
				ALTER TABLE [dbo].[Members] ADD  CONSTRAINT [DF_Members_wantFirefighterReq]  DEFAULT ((0)) FOR [wantFirefighterReq]
				";

			// The whole batch, the table plus its default constraints, goes through one
			// ExecuteNonQuery call, and only after that is version 1.0 recorded.
			ExecuteNonQuery(sqlText, "CreateTable");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		private void PopulateDataSet(Int32 majV, Int32 minV)
		{
			String sqlText;

			switch (majV * 100 + minV)
			{
				// The insert is wrapped in an existence check on loginName, so rerunning this step
				// does not add a second row with the same login.
				case 102:
					// Populate Table
					sqlText = @"if (not exists(select * from Members where loginName like 'WELRITRODeveloper'))
							insert into Members 
							(loginName, password, Surname, GivenName, emailAddress, notificationAddress, Active, Role,
							callNotification, wantAmboData, wantEMTDrvrReq, wantMedicReq, wantOperReq, disableAllNotifications, wantFirefighterReq)
							values 
							('WELRITRODeveloper', 'DEVELOPER_PASSWORD_PLACEHOLDER', 'Developer', 'WELRITRO', 'support@dispatchvendor.example', 'support@dispatchvendor.example', 1, 3,
							1, 1, 1, 1, 1, 0, 1)";
					ExecuteNonQuery(sqlText, "PopulateDataSet");
					break;

				// This is the same guarded insert as step 1.2, for a different login. Its flag
				// values set disableAllNotifications to 1 and every other notification flag to 0.
				case 104:
					// Populate Table
					sqlText = @"if (not exists(select * from Members where loginName like 'DefaultAdmin'))
							insert into Members 
							(loginName, password, Surname, GivenName, emailAddress, notificationAddress, Active, Role,
							callNotification, wantAmboData, wantEMTDrvrReq, wantMedicReq, wantOperReq, disableAllNotifications, wantFirefighterReq)
							values 
							('DefaultAdmin', 'pa55w0rd', 'Default', 'Admin', '', '', 1, 3,
							0, 0, 0, 0, 0, 1, 0)";
					ExecuteNonQuery(sqlText, "PopulateDataSet");
					break;

				// Only rows holding exactly 13.0 change, to 11.0. Rows at the 8.5 default or any
				// other value are left alone.
				case 111:
					// Populate Table
					sqlText = @"update Members set FontSize = 11.0 where FontSize = 13.0";
					ExecuteNonQuery(sqlText, "PopulateDataSet");
					break;


			}
			// The version is recorded even for a code with no case, so such a step is marked done
			// without running any SQL.
			SetVersionInfo(entityType, entityName, majV, minV);
		}
	}

}
