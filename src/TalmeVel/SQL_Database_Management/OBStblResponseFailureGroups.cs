/*
 * Makes sure the ResponseFailureGroups table exists and has its clustered primary key, and records
 * version numbers as it goes. The first Execute creates the table at version 1.0 when
 * CheckTableExists reports it missing and loads its schema. When CheckForUpdate returns false for
 * version 1.1, it then adds the key on idx and records 1.1. The change-number overload only
 * prepares and refreshes the routines table.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class OBStblResponseFailureGroups : SqlDbMgmt
	{
		/// <summary>
		/// entityName is both the table name spliced into the SQL text and the key under which
		/// SetVersionInfo records the version.
		/// </summary>
		string entityName = "ResponseFailureGroups";
		string entityType = "Table";

		public OBStblResponseFailureGroups()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			// Prepare is the only call that receives the connection, so it comes before every
			// other helper.
			Prepare(conn, false);

			if (!CheckTableExists(entityName))
			{
				// CreateTable records version 1.0 and creates no key; the primary key is added
				// only by ManageKeysAndIndices below.
				CreateTable(1, 0);
			}

			GetTableSchema(entityName);
			// Key management runs with the same 1.1 that was checked, so the recorded version
			// matches the check.
			if (!CheckForUpdate(entityType, entityName, 1, 1))
				ManageKeysAndIndices(1, 1);
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);

			FillRoutinesTable(true);
		}

		private void ManageKeysAndIndices(int majorVersion, int minorVersion)
		{
			string cmd = "";

			// Major and minor fold into one number: 1 and 1 give 101, the only value that adds the
			// key. The existence test keeps a rerun from adding PK_ResponseFailureGroups a second
			// time.
			int testVer = majorVersion * 100 + minorVersion;
			if (testVer == 101 && !TestKeyOrIndexExists(entityName, "PK_ResponseFailureGroups"))
			{
				cmd = "ALTER TABLE " + entityName + " ADD CONSTRAINT PK_ResponseFailureGroups PRIMARY KEY CLUSTERED (idx)";
			}

			// Nothing is executed when the key already exists or the version is not 1.1.
			if (!String.IsNullOrEmpty(cmd))
				ExecuteNonQuery(cmd, "ManageKeysAndIndices");

			// This runs whether or not a statement was issued, so a table that already had its key
			// is still recorded at 1.1.
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string cmd = "";

			int testVer = majorVersion * 100 + minorVersion;
			if (testVer == 101)
			{
			}
			else if (testVer == 104)
			{
				if (!TestColumnExists(tableSchema, "Contact"))
				{
					cmd = "ALTER TABLE [dbo].[HospitalNames] ADD Contact [nvarchar] (100) NOT NULL default ''";
				}
			}

			if (!String.IsNullOrEmpty(cmd))
			{
				ExecuteNonQuery(cmd, "AddColumns");
				SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
			}
		}

		private void CreateTable(int majorVersion, int minorVersion)
		{
			// The table is created with no key; idx numbers rows from 1 upward in steps of 1, and
			// active defaults to 1.
			string cmd = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[ResponseFailureGroups](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[active] [bit] NOT NULL default(1),
					[groupName] [nvarchar](50) NOT NULL
				) ON [PRIMARY]
				";

			ExecuteNonQuery(cmd, "CreateTable");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		private void PopulateDataSet(int majV, int minV)
		{
			string cmd;
			int testVer = majV * 100 + minV;
			if (testVer == 102)
			{
				cmd = @"if (not exists(select * from HospitalNames where HospitalName like 'No Transport'))
								insert into HospitalNames (HospitalName) values ('No Transport')";
				ExecuteNonQuery(cmd, "PopulateDataSet");

				cmd = @"if (not exists(select * from HospitalNames where HospitalName like 'Refusal'))
								insert into HospitalNames (HospitalName) values ('Refusal')";
				ExecuteNonQuery(cmd, "PopulateDataSet");
			}

			SetVersionInfo(entityType, entityName, majV, minV);
		}
	}
}
