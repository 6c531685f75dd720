/*
 * Creates and fills MemberCallTypeSelections, which links member idx values to ActivityTypes idx
 * values. The plain Execute only prepares and reads the schema; the work is driven by the
 * change-number overload. There, change 100 creates the table when it is missing. Change 101
 * copies each member's call-type flags into rows once CheckForUpdate shows that version 1.1 is
 * unrecorded. Any other change number only refreshes routines.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace TalmeVel.SQL_Database_Management
{
	class tblMemberCallTypeSelections : SqlDbMgmt
	{
		string entityName = "MemberCallTypeSelections";
		string entityType = "Table";
		#region Publics
		public tblMemberCallTypeSelections() { }
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			GetTableSchema(entityName);
		}
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);

			FillRoutinesTable(true);
			// Change 100 checks only that the table exists and does not consult CheckForUpdate.
			switch (changeNumber)
			{
				case 100:
					{
						if (CheckTableExists(entityName) == false)
						{
							CreateTable(1, 0);
						}
						break;
					}
				case 101:
					{
						if (CheckForUpdate(entityType, entityName, 1, 1) == false)
						{
							PopulateDataSet(1, 1);
						}
						break;
					}

			}
		}
		#endregion
		#region Privates
		private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string allCommands = "";
			int testValue = majorVersion * 100 + minorVersion;
			switch (testValue)
			{
			}

			if (!String.IsNullOrEmpty(allCommands))
			{
				ExecuteNonQuery(allCommands, "AddColumns");
				SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
			}
		}
		private void CreateTable(int majorVersion, int minorVersion)
		{
			string sqlCommand = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[MemberCallTypeSelections](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[memberIdx] int not null,
					[callTypeIdx] int not null
				 CONSTRAINT [PK_MemberCallTypeSelections] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				";
			ExecuteNonQuery(sqlCommand, "CreateTable");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
		private void PopulateDataSet(int majV, int minV)
		{
			int testValue = majV * 100 + minV;
			switch (testValue)
			{
				case 101:
					{
						// For each activity name the idx is looked up, and one row is inserted for
						// each member whose matching flag is 1; for example, every member with
						// WantFireCall = 1 gets a row pointing at Fire. @callTypeIdx is reset to
						// null before the Code 60 lookup because a SELECT that matches no row
						// leaves the variable unchanged. Without the reset, the Police idx would
						// remain and pass the null check.
						string allCommands = @"
						declare @callTypeIdx int
						select @callTypeIdx = idx from ActivityTypes where Activity like 'Fire'
						insert into [MemberCallTypeSelections] (memberIdx, callTypeIdx) select idx, @callTypeIdx from Members where WantFireCall = 1

						select @callTypeIdx = idx from ActivityTypes where Activity like 'Medical'
						insert into [MemberCallTypeSelections] (memberIdx, callTypeIdx) select idx, @callTypeIdx from Members where WantMedCall = 1

						select @callTypeIdx = idx from ActivityTypes where Activity like 'Police'
						insert into [MemberCallTypeSelections] (memberIdx, callTypeIdx) select idx, @callTypeIdx from Members where WantPoliceCall = 1

						set @callTypeIdx = null
						select @callTypeIdx = idx from ActivityTypes where Activity like 'Code 60'
						if (@callTypeIdx is not null)
						begin
							insert into [MemberCallTypeSelections] (memberIdx, callTypeIdx) select idx, @callTypeIdx from Members where Code60 = 1
						end";
						ExecuteNonQuery(allCommands, "PopulateDataSet");
						break;
					}
			}
			// Version 1.1 is recorded after the batch, whatever rows it inserted.
			SetVersionInfo(entityType, entityName, majV, minV);

		}
		#endregion
	}
}
