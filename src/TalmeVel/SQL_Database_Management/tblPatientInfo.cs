/*
 * Creates and migrates the PatientInfo table, one row per activity, whose personal fields are
 * stored as varbinary(2048). Each migration step is keyed by a (major, minor) pair and runs only
 * when CheckForUpdate returns false for that pair. The step methods record the pair through
 * SetVersionInfo, mostly unconditionally. Their switches use the pair as a change number, so 1.4
 * becomes 104. The two-argument Execute creates the table and applies steps 1.1 to 1.5 in order.
 * The three-argument Execute applies the single later step (106 to 109) that the caller names.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class tblPatientInfo : SqlDbMgmt
	{
		/// <summary>
		/// Used as the table name in the SQL and as the key under which CheckForUpdate and
		/// SetVersionInfo track this entity's steps.
		/// </summary>
		private string entityName = "PatientInfo";
		/// <summary>
		/// Spliced into the CREATE statement and passed with entityName to the version calls.
		/// </summary>
		private string entityType = "Table";

		public tblPatientInfo() { }

		/// <summary>
		/// Steps run in a fixed order. Step 1.2 needs the table. Step 1.5 copies into the columns
		/// that step 1.4 adds, so reordering the calls would make its UPDATE reference columns that
		/// do not exist yet.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);

			if (!CheckTableExists(entityName))
				CreateTable(1, 0);

			// Read once before steps 1.3 and 1.4. It is not refreshed, so TestColumnExists sees
			// the columns present at this moment.
			DataTable tableSchema = GetTableSchema(entityName);

			if (!CheckForUpdate(entityType, entityName, 1, 1))
				ManageKeysAndIndices(1, 1);

			if (!CheckForUpdate(entityType, entityName, 1, 2))
				CreateRequiredRecords(1, 2);

			if (!CheckForUpdate(entityType, entityName, 1, 3))
				AddColumns(tableSchema, 1, 3);

			if (!CheckForUpdate(entityType, entityName, 1, 4))
				AddColumns(tableSchema, 1, 4);

			if (!CheckForUpdate(entityType, entityName, 1, 5))
				PopulateDataSet(1, 5);

		}

		/// <summary>
		/// Unlike the other overload, this one does not create the table, so it assumes the table
		/// exists. A changeNumber outside 106–109 matches no case, and nothing is run or recorded.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);

			// Fetched here so that column checks for the requested change see the current table.
			DataTable tableSchema = GetTableSchema(entityName);

			switch (changeNumber)
			{
				case 106:
					if (!CheckForUpdate(entityType, entityName, 1, 6))
						AddColumns(tableSchema, 1, 6);
					break;
				case 107:
					if (!CheckForUpdate(entityType, entityName, 1, 7))
						ModifyData(1, 7);
					break;
				case 108:
					// The column must be added before ModifyData 108 runs, because that update
					// writes to Acceptance. They are separate ExecuteNonQuery batches, so the
					// column exists when the update is compiled.
					if (!CheckForUpdate(entityType, entityName, 1, 8))
					{
						AddColumns(tableSchema, 1, 8);
						ModifyData(1, 8);
					}
					break;
				case 109:
					if (!CheckForUpdate(entityType, entityName, 1, 9))
						DropColumns(tableSchema, 1, 9);
					break;
			}
		}

		private void ModifyData(int majorVersion, int minorVersion)
		{
			string actionText = "";
			// Cases are keyed by the change number, for example majorVersion 1 and minorVersion 8
			// give 108.
			switch (majorVersion * 100 + minorVersion)
			{
				case 107:
					// Only when UsesEncryption returns false are the nine personal columns
					// decrypted in place and 1.7 recorded. Otherwise nothing is written, and
					// CheckForUpdate(1, 7) stays false on later calls.
					if (!UsesEncryption())
					{
						// Rows are updated only when both names are non-null and decrypt to
						// non-null, so rows that fail to decrypt keep their stored bytes.
						actionText = @"
								OPEN SYMMETRIC KEY WelritroSymetricKey DECRYPTION BY CERTIFICATE WELRITROCert
  
								update PatientInfo set
									FirstName = DECRYPTBYKEY(FirstName),
									MiddleInitial = DECRYPTBYKEY(MiddleInitial),
									LastName = DECRYPTBYKEY(LastName),
									Address = DECRYPTBYKEY(Address),
									City = DECRYPTBYKEY(City),
									State = DECRYPTBYKEY(State),
									Zip = DECRYPTBYKEY(Zip),
									Phone = DECRYPTBYKEY(Phone),
									Birth = DECRYPTBYKEY(Birth)
									where FirstName is not null 
										and LastName is not null
										and DECRYPTBYKEY(FirstName) is not null
										and DECRYPTBYKEY(LastName) is not null

								CLOSE SYMMETRIC KEY WelritroSymetricKey;
							";
						ExecuteNonQuery(actionText, "ModifyData");
						SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
					}
					break;
				case 108:
					// Maps the integer codes to text. For example, patientAcceptance 2 becomes
					// 'Phone Consult'. Codes outside 0–3 leave Acceptance at the '' default it got
					// when the column was added.
					actionText = @"
							update PatientInfo set Acceptance = 'Unknown' where patientAcceptance = 0
							update PatientInfo set Acceptance = 'Refusal' where patientAcceptance = 1
							update PatientInfo set Acceptance = 'Phone Consult' where patientAcceptance = 2
							update PatientInfo set Acceptance = 'Transfer' where patientAcceptance = 3
						";
					ExecuteNonQuery(actionText, "ModifyData");
					SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
					break;
			}
		}

		/// <summary>
		/// Builds one T-SQL batch in pieces. When UsesEncryption is true, the batch opens the
		/// symmetric key first and closes it last, and the inserted values are ENCRYPTBYKEY
		/// results. Otherwise they are plain varbinary conversions of ''.
		/// </summary>
		private void CreateRequiredRecords(int majorVersion, int minorVersion)
		{
			string actionText = "";
			if (UsesEncryption())
			{
				actionText += @"
						OPEN SYMMETRIC KEY WelritroSymetricKey DECRYPTION BY CERTIFICATE WELRITROCert
				";
			}
			// The table variable numbers every activity idx 1..N through its identity column, so
			// the WHILE loop can step through them by counter. For each activity with no
			// PatientInfo row, it inserts one. With no activities, @maxCtr is NULL, the loop
			// condition is never true, and nothing is inserted.
			actionText += @"
						declare @indices table 
						(
							idx int unique identity,
							callIdx int
						)
						insert @indices (callIdx) select idx from activity

						declare @ctr int
						declare @maxCtr int

						select @maxCtr = MAX(idx) from @indices
						select @ctr = 0
						while (@ctr < @maxCtr)
						begin
							select @ctr = @ctr + 1

							declare @testIdx int
							select @testIdx = callIdx from @indices where idx = @ctr

							if (not (exists(select * from PatientInfo where ActivityIdx = @testIdx)))
							begin
								insert PatientInfo(ActivityIdx, FirstName, MiddleInitial, LastName, Address, City, State, Zip, Phone, Birth)
								values
								(
									@testIdx,
				";
			// Nine values, matching the nine personal columns listed in the INSERT, from FirstName
			// through Birth.
			if (UsesEncryption())
			{
				actionText += @"
									ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), ''),
									ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), ''),
									ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), ''),
									ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), ''),
									ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), ''),
									ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), ''),
									ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), ''),
									ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), ''),
									ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), '')
				";
			}
			else
			{
				actionText += @"
									CONVERT(varbinary(2048), ''),
									CONVERT(varbinary(2048), ''),
									CONVERT(varbinary(2048), ''),
									CONVERT(varbinary(2048), ''),
									CONVERT(varbinary(2048), ''),
									CONVERT(varbinary(2048), ''),
									CONVERT(varbinary(2048), ''),
									CONVERT(varbinary(2048), ''),
									CONVERT(varbinary(2048), '')
				";
			}
			actionText += @"
								)
							end 
						end
				";
			if (UsesEncryption())
			{
				actionText += @"
						CLOSE SYMMETRIC KEY WelritroSymetricKey
							";
			}
			// The version is recorded after the batch runs. Rerunning is harmless because the
			// EXISTS test skips activities that already have a row.
			ExecuteNonQuery(actionText, "CreateRequiredRecords");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		/// <summary>
		/// Reads obsoletePatientName and writes ePatientName on the Activity table, with the key
		/// open only for the duration of the update.
		/// </summary>
		private void EncryptPatientNames(int majorVersion, int minorVersion)
		{
			string actionText = @"
								OPEN SYMMETRIC KEY WelritroSymetricKey DECRYPTION BY CERTIFICATE WELRITROCert;
								Update Activity set ePatientName = ENCRYPTBYKEY(Key_GUID('WelritroSymetricKey'), obsoletePatientName);
								CLOSE SYMMETRIC KEY WelritroSymetricKey;
							";
			ExecuteNonQuery(actionText, "EncryptPatientNames");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		private void ManageKeysAndIndices(int majorVersion, int minorVersion)
		{
			string actionText = "";
			// For 1.1, this gives 101, the only case handled here.
			int chgNum = majorVersion * 100 + minorVersion;
			switch (chgNum)
			{
				case 101:
					if (!TestKeyOrIndexExists(entityName, "IX_Activity_1"))
						actionText = "CREATE NONCLUSTERED INDEX IX_Activity_1 ON PatientInfo(ActivityIdx DESC)";
					break;
			}
			// actionText stays empty when the index already exists or the change number has no
			// case. Then no SQL runs, but the version below is still recorded.
			if (!String.IsNullOrEmpty(actionText))
				ExecuteNonQuery(actionText, "ManageKeysAndIndices");

			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		private void DropColumns(DataTable tableSchema, int majorVersion, int minorVersion)
		{

			int chgNum = majorVersion * 100 + minorVersion;
			switch (chgNum)
			{
				case 109:
					if (TestColumnExists(tableSchema, "patientAcceptance"))
						SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
					break;
			}

		}

		/// <summary>
		/// Each column is added only if the schema snapshot lacks it, so a partially applied step
		/// can be rerun. Every column is NOT NULL with a default, which lets existing rows receive
		/// that default. The version is recorded whatever the change number.
		/// </summary>
		private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string actionText = "";
			switch (majorVersion * 100 + minorVersion)
			{
				case 103:
					if (!TestColumnExists(tableSchema, "Vehicle"))
					{
						actionText = "ALTER TABLE [dbo].[PatientInfo] ADD Vehicle [nvarchar] (10) NOT NULL default ''";
						ExecuteNonQuery(actionText, "AddColumns");
					}
					break;
				case 104:
					if (!TestColumnExists(tableSchema, "needsReview"))
					{
						actionText = "ALTER TABLE [dbo].[PatientInfo] ADD needsReview [bit] NOT NULL default 0";
						ExecuteNonQuery(actionText, "AddColumns");
					}
					if (!TestColumnExists(tableSchema, "diagnosis"))
					{
						actionText = "ALTER TABLE [dbo].[PatientInfo] ADD diagnosis [nvarchar](1024) NOT NULL default ''";
						ExecuteNonQuery(actionText, "AddColumns");
					}
					if (!TestColumnExists(tableSchema, "issues"))
					{
						actionText = "ALTER TABLE [dbo].[PatientInfo] ADD issues [nvarchar](1024) NOT NULL default ''";
						ExecuteNonQuery(actionText, "AddColumns");
					}
					if (!TestColumnExists(tableSchema, "patientAcceptance"))
					{
						actionText = "ALTER TABLE [dbo].[PatientInfo] ADD patientAcceptance [int] NOT NULL default 0";
						ExecuteNonQuery(actionText, "AddColumns");
					}
					if (!TestColumnExists(tableSchema, "ptSubType"))
					{
						actionText = "ALTER TABLE [dbo].[PatientInfo] ADD ptSubType [nvarchar](200) NOT NULL default ''";
						ExecuteNonQuery(actionText, "AddColumns");
					}
					if (!TestColumnExists(tableSchema, "ptType"))
					{
						actionText = "ALTER TABLE [dbo].[PatientInfo] ADD ptType [int] NOT NULL default 0";
						ExecuteNonQuery(actionText, "AddColumns");
					}
					if (!TestColumnExists(tableSchema, "recPhysician"))
					{
						actionText = "ALTER TABLE [dbo].[PatientInfo] ADD recPhysician [nvarchar](200) NOT NULL default ''";
						ExecuteNonQuery(actionText, "AddColumns");
					}
					if (!TestColumnExists(tableSchema, "recUnit"))
					{
						actionText = "ALTER TABLE [dbo].[PatientInfo] ADD recUnit [nvarchar](200) NOT NULL default ''";
						ExecuteNonQuery(actionText, "AddColumns");
					}
					if (!TestColumnExists(tableSchema, "refFacility"))
					{
						actionText = "ALTER TABLE [dbo].[PatientInfo] ADD refFacility [nvarchar](200) NOT NULL default ''";
						ExecuteNonQuery(actionText, "AddColumns");
					}
					if (!TestColumnExists(tableSchema, "refPhysician"))
					{
						actionText = "ALTER TABLE [dbo].[PatientInfo] ADD refPhysician [nvarchar](200) NOT NULL default ''";
						ExecuteNonQuery(actionText, "AddColumns");
					}
					if (!TestColumnExists(tableSchema, "transportTeam"))
					{
						actionText = "ALTER TABLE [dbo].[PatientInfo] ADD transportTeam [nvarchar](200) NOT NULL default ''";
						ExecuteNonQuery(actionText, "AddColumns");
					}
					if (!TestColumnExists(tableSchema, "TransportType"))
					{
						actionText = "ALTER TABLE [dbo].[PatientInfo] ADD TransportType [int] NOT NULL default 0";
						ExecuteNonQuery(actionText, "AddColumns");
					}
					break;
				case 106:
					if (!TestColumnExists(tableSchema, "FacNum"))
					{
						actionText = "ALTER TABLE [dbo].[PatientInfo] ADD FacNum [nvarchar] (100) NOT NULL default ''";
						ExecuteNonQuery(actionText, "AddColumns");
					}
					break;
				case 108:
					if (!TestColumnExists(tableSchema, "Acceptance"))
					{
						actionText = "ALTER TABLE [dbo].[PatientInfo] ADD Acceptance [nvarchar] (200) NOT NULL default ''";
						ExecuteNonQuery(actionText, "AddColumns");
					}
					break;
			}
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);

		}

		/// <summary>
		/// Change 105 copies review and transport fields from ReactData rows with a nonzero ptType
		/// onto the PatientInfo row whose ActivityIdx equals that row's eventIdx.
		/// </summary>
		private void PopulateDataSet(int majV, int minV)
		{
			String actionText = "";
			int chgNum = majV * 100 + minV;
			switch (chgNum)
			{
				case 105:
					// lclIdx runs 1..N in a fresh table variable, so each counter value selects
					// exactly one staged row. If several rows share an eventIdx, the one processed
					// last overwrites the others. Rows with no matching PatientInfo update
					// nothing.
					actionText = @"
						declare @react table
						(
							lclIdx int unique identity,
							idx int,
							eventIdx int,
							needsReview bit,
							diagnosis nvarchar(1024),
							issues nvarchar(1024),
							patientAcceptance int,
							ptSubType nvarchar(200),
							ptType int,
							recPhysician nvarchar(200),
							recUnit nvarchar(200),
							refFacility nvarchar(200),
							refPhysician nvarchar(200),
							transportTeam nvarchar(200),
							TransportType int
						)

						insert into @react (idx, eventIdx, needsReview, diagnosis, issues, patientAcceptance, 
								ptSubType, ptType, 
								recPhysician, recUnit, refFacility, refPhysician,
								transportTeam, TransportType) 
							select
								idx, eventIdx, needsReview, diagnosis, issues, patientAcceptance,
								ptSubType, ptType, 
								recPhysician, recUnit, refFacility, refPhysician,
								transportTeam, TransportType
							from ReactData where ptType != 0
	
						declare @ctr int
						declare @limit int
						select @limit = MAX(lclIdx) from @react
						select @ctr = 0

						declare @eventIdx int
						declare @needsReview bit
						declare @diagnosis nvarchar(1024)
						declare @issues nvarchar(1024)
						declare @patientAcceptance int
						declare @ptSubType nvarchar(200)
						declare @ptType int
						declare @recPhysician nvarchar(200)
						declare @recUnit nvarchar(200)
						declare @refFacility nvarchar(200)
						declare @refPhysician nvarchar(200)
						declare @transportTeam nvarchar(200)
						declare @TransportType int

						while (@ctr < @limit)
						begin
							select @ctr = @ctr + 1
							select 
									@eventIdx = eventIdx,
									@needsReview = needsReview,
									@diagnosis = diagnosis,
									@issues = issues,
									@patientAcceptance = patientAcceptance,
									@ptSubType = ptSubType,
									@ptType = ptType,
									@recPhysician = recPhysician,
									@recUnit = recUnit,
									@refFacility = refFacility,
									@refPhysician = refPhysician,
									@transportTeam = transportTeam,
									@TransportType = TransportType
								from @react where lclIdx = @ctr
							update PatientInfo	
								set needsReview = @needsReview,
									diagnosis = @diagnosis,
									issues = @issues,
									patientAcceptance = @patientAcceptance,
									ptSubType = @ptSubType,
									ptType = @ptType,
									recPhysician = @recPhysician,
									recUnit = @recUnit,
									refFacility = @refFacility,
									refPhysician = @refPhysician,
									transportTeam = @transportTeam,
									TransportType = @TransportType
								where ActivityIdx = @eventIdx
						end
						";
					ExecuteNonQuery(actionText, "PopulateDataSet");
					break;


			}
			// Recorded even when chgNum matches no case and no SQL ran.
			SetVersionInfo(entityType, entityName, majV, minV);

		}

		/// <summary>
		/// Records version 1.0 for a new table. The personal columns are varbinary so that they can
		/// hold either encrypted or plainly converted bytes. The clustered primary key is on the
		/// identity column idx.
		/// </summary>
		private void CreateTable(int majorVersion, int minorVersion)
		{
			string actionText = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE " + entityType + @" [dbo].[" + entityName + @"](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[ActivityIdx] [int] NOT NULL,
					[FirstName] [varbinary] (2048) NULL,
					[MiddleInitial] [varbinary] (2048),
					[LastName] [varbinary] (2048) NULL,
					[Address] [varbinary] (2048) NULL,
					[City] [varbinary] (2048) NULL,
					[State] [varbinary] (2048) NULL,
					[Zip] [varbinary] (2048) NULL,
					[Phone] [varbinary](2048) NULL,
					[Birth] [varbinary] (2048) NULL,
				 CONSTRAINT [PK_PatientInfo] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				";
			ExecuteNonQuery(actionText, "CreateTable");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
