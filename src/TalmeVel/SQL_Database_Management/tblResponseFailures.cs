/*
 * Builds and versions the IncidentFailureCodes SQL Server table through helpers inherited from
 * SqlDbMgmt. Execute acts only when isPrimary is true. It calls Prepare first, creates the table
 * at version 1.0 if it is missing, then runs the 1.1 seed only when CheckForUpdate returns false
 * for that version. Each private step turns its version into one number, major*100+minor, switches
 * on that number to pick its SQL, and stamps the version with SetVersionInfo. The other Execute
 * overload only prepares the connection and calls FillRoutinesTable(true).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	/// <summary>
	/// Each instance handles the single table named in entityName, and every version check and
	/// stamp below passes entityType and entityName, so the stored version is kept per table.
	/// </summary>
	class tblResponseFailures : SqlDbMgmt
	{
		/// <summary>
		/// Table name passed to the existence, schema, key and version helpers; the literal SQL in
		/// this class hardcodes the same name, so a rename must change both.
		/// </summary>
		string entityName = "IncidentFailureCodes";
		/// <summary>
		/// Kind tag passed alongside the name with every version check and every version stamp.
		/// </summary>
		string entityType = "Table";

		public tblResponseFailures()
		{
		}

		/// <summary>
		/// Runs the create-then-seed sequence; when isPrimary is false it does nothing at all, not
		/// even Prepare.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			if (isPrimary)
			{
				// Prepare is given conn before any check or SQL runs; every later step in this
				// method goes through base helpers rather than using conn directly.
				Prepare(conn, false);

				// A missing table is created at 1.0; an existing one is left as it is, whatever
				// its columns.
				if (!CheckTableExists(entityName))
				{
					CreateTable(1, 0);
				}

				GetTableSchema(entityName);

				// The seed is gated by the CheckForUpdate result for 1.1, not by what the table
				// holds; PopulateDataSet's inserts do not look for existing rows.
				if (!CheckForUpdate(entityType, entityName, 1, 1))
				{
					// Passing (1, 1) gives 1*100+1 = 101 inside PopulateDataSet, the one version
					// that has seed rows.
					PopulateDataSet(1, 1);
				}
			}
			return;
		}

		/// <summary>
		/// Unlike the two-argument Execute, this runs whether or not isPrimary is set and does no
		/// table creation or seeding; it prepares conn and hands off to FillRoutinesTable(true).
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			return;
		}

		/// <summary>
		/// Adds the primary key for version 1.5 (1*100+5 = 105) on idx, since CreateTable builds
		/// the table without one.
		/// </summary>
		private void ManageKeysAndIndices(int majorVersion, int minorVersion)
		{
			// An empty string means no DDL is due for this version.
			string sql = "";
			// The encoding needs a minor number below 100: 1.5 becomes 105, but 1.100 would give
			// 200, the same as 2.0.
			var version = majorVersion * 100 + minorVersion;

			switch (version)
			{
				case 105:  // Version 1.5
					// The existence test keeps the ALTER from failing on a duplicate constraint
					// when this step is repeated on a table that already has the key.
					if (!TestKeyOrIndexExists(entityName, "PK_IncidentFailureCodes"))
					{
						// Clustered key on the identity column idx.
						sql = "ALTER TABLE " + entityName + " ADD CONSTRAINT PK_IncidentFailureCodes PRIMARY KEY CLUSTERED (idx)";
					}
					break;

				default:
					break;
			}
			// Only non-empty SQL is executed, so a version without a case, or 1.5 with the key
			// already present, sends nothing to the server.
			if (!String.IsNullOrEmpty(sql))
			{
				ExecuteNonQuery(sql, "ManageKeysAndIndices");
			}
			// The version is stamped even when no ALTER ran, so a table that already had the key
			// still records 1.5.
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		/// <summary>
		/// Same switch pattern for column additions, but no version has a case yet, so every call
		/// falls to default and sql stays empty.
		/// </summary>
		private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string sql = "";
			var version = majorVersion * 100 + minorVersion;

			switch (version)
			{
				default:
					break;
			}

			// Unlike ManageKeysAndIndices, the version here is stamped only when SQL actually ran,
			// so a version with no column change records nothing.
			if (!String.IsNullOrEmpty(sql))
			{
				ExecuteNonQuery(sql, "AddColumns");
				SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
			}
		}

		/// <summary>
		/// Creates the table with no primary key; the key comes only from the 1.5 step in
		/// ManageKeysAndIndices.
		/// </summary>
		private void CreateTable(int majorVersion, int minorVersion)
		{
			// idx is an identity starting at 1 and stepping by 1; the three text columns are NOT
			// NULL with a single-space default, so an insert that omits one of them stores ' '
			// instead of being rejected.
			string sql = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[IncidentFailureCodes](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[callGroup] [nvarchar](50) NOT NULL,
					[callType] [nvarchar](50) NOT NULL,
					[callTypeDescriptionText] [nvarchar](50) NOT NULL
				) ON [PRIMARY]
				ALTER TABLE [dbo].[IncidentFailureCodes] ADD  CONSTRAINT [DF_IncidentFailureCodes_callGroup]  DEFAULT (' ') FOR [callGroup]
				ALTER TABLE [dbo].[IncidentFailureCodes] ADD  CONSTRAINT [DF_IncidentFailureCodes_callType]  DEFAULT (' ') FOR [callType]
				ALTER TABLE [dbo].[IncidentFailureCodes] ADD  CONSTRAINT [DF_IncidentFailureCodes_callTypeDescriptionText]  DEFAULT (' ') FOR [callTypeDescriptionText]
				";

			// The whole batch, the SET options, the CREATE and the three ALTERs, goes to the
			// server in one ExecuteNonQuery call.
			ExecuteNonQuery(sql, "CreateTable");
			// Stamped with the version passed in, which Execute gives as (1, 0).
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		/// <summary>
		/// Seeds rows for version 101 only; any other version inserts nothing but is still stamped.
		/// </summary>
		private void PopulateDataSet(int majV, int minV)
		{
			string sql = null;
			// Execute passes (1, 1), so version is 101 and the case below runs.
			int version = majV * 100 + minV;
			switch (version)
			{
				case 101:
					// Rows leave idx to the identity; callType and callTypeDescriptionText carry
					// the same text in every row, and callType is not unique across groups, since
					// 'React Ground changed to Flight' appears under both 'Uncancelled' and
					// 'Cancelled'.
					sql = @"
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Late Response', 'Weather Delay', 'Weather Delay')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Late Response', 'Maintenance Delay', 'Maintenance Delay')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Late Response', 'On Another Flight', 'On Another Flight')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Late Response', 'Delayed to Re-fuel', 'Delayed to Re-fuel')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Uncancelled', 'Cancelled in error', 'Cancelled in error')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Uncancelled', 'Patient Changed Mind', 'Patient Changed Mind')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Uncancelled', 'React Ground changed to Flight', 'React Ground changed to Flight')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Abort by Referring Facility', 'Abort by Referring Facility')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Abort Mechanical', 'Abort Mechanical')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Abort PR for Emergency Flight', 'Abort PR for Emergency Flight')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Abort Weather', 'Abort Weather')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Accdntl Trip-Med Alrm/No Trans', 'Accdntl Trip-Med Alrm/No Trans')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'All Units Busy', 'All Units Busy')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Cancel Caller Queue Call', 'Cancel Caller Queue Call')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Cancelled by Admin. Decision', 'Cancelled by Admin. Decision')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Cancelled by Caller for Today', 'Cancelled by Caller for Today')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Cancelled per Command', 'Cancelled per Command')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Cath Lab Calldown', 'Cath Lab Calldown')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Changed Appointment Time', 'Changed Appointment Time')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Complete Fire Call', 'Complete Fire Call')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Complete Mutual Aid', 'Complete Mutual Aid')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Complete Rescue/Medical', 'Complete Rescue/Medical')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Complete Special Event', 'Complete Special Event')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Completed, Non Patient Mission', 'Completed, Non Patient Mission')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Consult Only', 'Consult Only')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Copied Call Not Used', 'Copied Call Not Used')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Crew Assist', 'Crew Assist')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Data entry error', 'Data entry error')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Disregard per other EMS agency', 'Disregard per other EMS agency')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Diverted to different flight', 'Diverted to different flight')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'False Alarm', 'False Alarm')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Ground changed to flight', 'Ground changed to flight')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Ground to locatoins, flight re', 'Ground to locatoins, flight re')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'King of Hearts Complete', 'King of Hearts Complete')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Late to pickup', 'Late to pickup')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Maintenance Flight', 'Maintenance Flight')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Manned Knox Box', 'Manned Knox Box')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Medical refusal obtained', 'Medical refusal obtained')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Missed - Maintenance', 'Missed - Maintenance')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Missed - No East Side Rig Available', 'Missed - No East Side Rig Available')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Missed - No West Side Rig Available', 'Missed - No West Side Rig Available')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Missed Crew Time Out', 'Missed Crew Time Out')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Missed Simultaneous Request', 'Missed Simultaneous Request')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Missed, React on ground', 'Missed, React on ground')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Missed, Speedee Courier Called', 'Missed, Speedee Courier Called')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Missed, Weather', 'Missed, Weather')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Missed - Training', 'Missed - Training')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'No Crew Available', 'No Crew Available')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'No Patient Contact', 'No Patient Contact')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'No Transport, No Contact', 'No Transport, No Contact')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'No Transport / Lift Assist Only', 'No Transport / Lift Assist Only')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'One call Referral Completed', 'One call Referral Completed')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Other service transported', 'Other service transported')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Out of service', 'Out of service')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Out of service for maintenance', 'Out of service for maintenance')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Pager Test', 'Pager Test')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Paramedic Upgrade', 'Paramedic Upgrade')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Patient admitted to hospital', 'Patient admitted to hospital')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Patient cancelled', 'Patient cancelled')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Patient deceased', 'Patient deceased')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Patient Discharged from Facility', 'Patient Discharged from Facility')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Patient not found', 'Patient not found')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Patient Refusing to go w/crew', 'Patient Refusing to go w/crew')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Patient unable to board', 'Patient unable to board')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Public Assist', 'Public Assist')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Public Relations', 'Public Relations')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'React Ground changed to Flight', 'React Ground changed to Flight')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Referred to other agency', 'Referred to other agency')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Rescue / Medical Assist', 'Rescue / Medical Assist')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Return to Hanger', 'Return to Hanger')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'RFD call, 1 Amb available', 'RFD call, 1 Amb available')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Special Event Cancelled', 'Special Event Cancelled')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Stand Down', 'Stand Down')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Stretcher requested W/C', 'Stretcher requested W/C')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Test call', 'Test call')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Time slot not available', 'Time slot not available')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Training Flight', 'Training Flight')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Trauma All Call (Level 1)', 'Trauma All Call (Level 1)')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Trauma Level 2 (Surgeon only)', 'Trauma Level 2 (Surgeon only)')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Unable d/t time/date', 'Unable d/t time/date')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Unable due to Manpower shortage', 'Unable due to Manpower shortage')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'W/C Requested Stretcher', 'W/C Requested Stretcher')
							insert into IncidentFailureCodes (callGroup, callType, callTypeDescriptionText) values ('Cancelled', 'Weather', 'Weather')
							";

					// All the inserts go as one batch in a single ExecuteNonQuery call.
					ExecuteNonQuery(sql, "PopulateDataSet");
					break;

				default:
					break;
			}
			// Stamped after the switch, so a version without a case is still recorded as applied.
			SetVersionInfo(entityType, entityName, majV, minV);
		}
	}
}
