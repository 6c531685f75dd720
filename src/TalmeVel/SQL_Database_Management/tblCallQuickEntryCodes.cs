/*
 * Creates and seeds the CallQuickEntryCodes table, which holds call types, their description text
 * and a group label. On the primary connection, Execute creates the table if it is missing and
 * then works through numbered version steps (1.1 and 1.2) in order. Each step runs only when
 * CheckForUpdate returns false for that version, and it calls SetVersionInfo with the same pair.
 * Step 1.2 inserts a fixed list of call types. A guard on each insert lets the step run again
 * without adding a second row for the same callType.
 */
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	/// <summary>
	/// Handles the CallQuickEntryCodes table through the SqlDbMgmt helpers (Prepare,
	/// CheckTableExists, CheckForUpdate, ExecuteNonQuery, SetVersionInfo), which every method here
	/// calls.
	/// </summary>
	class tblCallQuickEntryCodes : SqlDbMgmt
	{
		/// <summary>
		/// Serves as both the SQL table name, passed to CheckTableExists and GetTableSchema, and as
		/// the key passed to CheckForUpdate and SetVersionInfo, so it must match the name used in
		/// the CREATE TABLE text.
		/// </summary>
		string entityName = "CallQuickEntryCodes";
		/// <summary>
		/// Paired with entityName in every CheckForUpdate and SetVersionInfo call, so the version
		/// checks made here and the versions recorded here use the same (type, name) key.
		/// </summary>
		string entityType = "Table";
		#region IConfigureESSSystem Members

		public tblCallQuickEntryCodes()
		{
		}
		/// <summary>
		/// Does nothing unless isPrimary is true. Otherwise it creates the table if needed, then
		/// applies version steps from lowest to highest, so each later step can rely on what the
		/// earlier ones built.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			if (isPrimary)
			{
				// Prepare gets the connection before any other base helper is called, both here
				// and in the other overload.
				Prepare(conn, false);
				if (!CheckTableExists(entityName))
				{
					// A new table is recorded as version 1.0. That is below every step that
					// follows, so on a fresh database each of those steps is then checked.
					CreateTable(1, 0);
				}


				// Read only after the table may have been created, so the schema passed to
				// AddColumns describes a table that exists.
				DataTable tableSchema = GetTableSchema(entityName);


				// Step 1.1 runs only when CheckForUpdate returns false for (Table,
				// CallQuickEntryCodes, 1, 1).
				if (!CheckForUpdate(entityType, entityName, 1, 1))
				{
                    AddColumns(tableSchema, 1, 1);
                }


                // Step 1.2 inserts rows and comes after creation, because the inserts need the
                // table to be present.
                if (!CheckForUpdate(entityType, entityName, 1, 2))
                {
                    PopulateDataSet(1, 2);
                }

            }
		}

        /// <summary>
        /// Calls Prepare and then FillRoutinesTable(true) on every call. It does not create tables
        /// or apply version steps.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }


        /// <summary>
        /// ExecuteNonQuery and SetVersionInfo run only when cmd holds text, so version 1.1 is
        /// recorded only together with an issued command.
        /// </summary>
        private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string cmd = "";

			if (!string.IsNullOrEmpty(cmd))
			{
				ExecuteNonQuery(cmd, "AddColumns");
				SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
			}
		}
		/// <summary>
		/// Creates the table and then records the given version. The caller passes 1.0.
		/// </summary>
		private void CreateTable(int majorVersion, int minorVersion)
		{
			// idx is an identity column starting at 1 and stepping by 1, and it is the clustered
			// primary key. callGroup gets a single-space default, which applies when an insert
			// leaves that column out.
			string sql = 
				@"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[CallQuickEntryCodes](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[callType] [nvarchar](50) NOT NULL,
					[callTypeDescriptionText] [nvarchar](50) NOT NULL,
					[callGroup] [nvarchar](50) NOT NULL,
				 CONSTRAINT [PK_CallQuickEntryCodes] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				ALTER TABLE [dbo].[CallQuickEntryCodes] ADD  CONSTRAINT [DF_CallQuickEntryCodes_callGroup]  DEFAULT (' ') FOR [callGroup]
				";
			ExecuteNonQuery(sql, "CreateTable");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		/// <summary>
		/// Runs the fixed inserts for one version step and then records that version. The step is
		/// picked from the two version parts through a single switch number.
		/// </summary>
		private void PopulateDataSet(int majV, int minV)
		{
			string sql;
			// Joins the parts into one number, so (1, 2) gives 1*100+2 = 102. This stays distinct
			// only while minV is below 100.
			int number = majV * 100 + minV;
			switch (number)
			{

			// Version 1.2 adds 36 call types: 10 in group Fire, 21 in Medical and 5 in
			// Miscellaneous.
			case 102:
				// Each statement inserts only when no row has a matching callType. A LIKE pattern
				// with no wildcard characters matches only that exact value, so running the step
				// again adds no duplicate callType rows.
				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Automatic Alarm'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Automatic Alarm', 'Automatic Alarm', 'Fire')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Automatic Commercial Fire Alarm'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Automatic Commercial Fire Alarm', 'Automatic Commercial Fire Alarm', 'Fire')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Automatic Residential Fire Alarm'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Automatic Residential Fire Alarm', 'Automatic Residential Fire Alarm', 'Fire')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Manual Pull Alarm'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Manual Pull Alarm', 'Manual Pull Alarm', 'Fire')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Water Flow Alarm'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Water Flow Alarm', 'Water Flow Alarm', 'Fire')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Smoke Detector - No Smoke'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Smoke Detector - No Smoke', 'Smoke Detector - No Smoke', 'Fire')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Smoke Detector - Smell of Smoke'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Smoke Detector - Smell of Smoke', 'Smoke Detector - Smell of Smoke', 'Fire')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Structure Fire - Smoke Showing'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Structure Fire - Smoke Showing', 'Structure Fire - Smoke Showing', 'Fire')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Structure Fire - Flames Showing'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Structure Fire - Flames Showing', 'Structure Fire - Flames Showing', 'Fire')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Vehicle Fire'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Vehicle Fire', 'Vehicle Fire', 'Fire')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Lift Assist'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Lift Assist', 'Lift Assist', 'Medical')";
				// Every statement goes through its own ExecuteNonQuery call, so the rows are sent
				// one at a time, in the order listed.
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Trouble Breathing'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Trouble Breathing', 'Trouble Breathing', 'Medical')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Chest Pain'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Chest Pain', 'Chest Pain', 'Medical')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Heart Attack'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Heart Attack', 'Heart Attack', 'Medical')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Cardiac Arrest'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Cardiac Arrest', 'Cardiac Arrest', 'Medical')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Respiratory Arrest'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Respiratory Arrest', 'Respiratory Arrest', 'Medical')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				// This row stores the short form ALOC as its description text rather than
				// repeating the callType.
				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Altered Level of Consciousness '))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Altered Level of Consciousness ', 'ALOC', 'Medical')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				// The description text here, ETOH, differs from the callType, Alcohol. Both are
				// stored.
				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Alcohol'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Alcohol', 'ETOH', 'Medical')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				// The description text Code P is stored for the callType Psychiatric Patient.
				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Psychiatric Patient'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Psychiatric Patient', 'Code P', 'Medical')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Panic Attack'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Panic Attack', 'Panic Attack', 'Medical')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Asthma'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Asthma', 'Asthma', 'Medical')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Fall Victim'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Fall Victim', 'Fall Victim', 'Medical')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Fall from Height'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Fall from Height', 'Fall from Height', 'Medical')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Penetrating Wound'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Penetrating Wound', 'Penetrating Wound', 'Medical')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Broken Leg'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Broken Leg', 'Broken Leg', 'Medical')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Broken Arm'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Broken Arm', 'Broken Arm', 'Medical')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Seizures'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Seizures', 'Seizures', 'Medical')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'High Fever'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('High Fever', 'High Fever', 'Medical')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Feeling Ill'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Feeling Ill', 'Feeling Ill', 'Medical')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Passing Blood'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Passing Blood', 'Passing Blood', 'Medical')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Possible Suicide Attempt'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Possible Suicide Attempt', 'Possible Suicide Attempt', 'Medical')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				// The last five rows use the group Miscellaneous.
				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Vehicle Lock Out'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Vehicle Lock Out', 'Vehicle Lock Out', 'Miscellaneous')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Vehicle Lock Out - Children in Vehicle'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Vehicle Lock Out - Children in Vehicle', 'Vehicle Lock Out - Children in Vehicle', 'Miscellaneous')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Residential Lock Out'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Residential Lock Out', 'Residential Lock Out', 'Miscellaneous')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Welfare Check'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Welfare Check', 'Welfare Check', 'Miscellaneous')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CallQuickEntryCodes where callType like 'Police Assist'))
								insert into CallQuickEntryCodes (callType, callTypeDescriptionText, callGroup) values ('Police Assist', 'Police Assist', 'Miscellaneous')";
				ExecuteNonQuery(sql, "PopulateDataSet");
				break;
			}
			// Called after the switch for any number, so a version with no matching case is still
			// recorded without inserting rows.
			SetVersionInfo(entityType, entityName, majV, minV);
        }
       #endregion IConfigureESSSystem Members
	}
}
