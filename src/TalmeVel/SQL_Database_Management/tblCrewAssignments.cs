/*
 * Creates the CrewAssignments table on the primary connection when it is missing. The table has an
 * identity key plus four pairs of member-name and number columns, and it is recorded at version
 * 1.1.
 */
using System.Data;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class tblCrewAssignments : SqlDbMgmt
	{
		string entityName = "CrewAssignments";
		string entityType = "Table";
		#region IConfigureESSSystem Members

		public tblCrewAssignments()
		{
		}
		/// <summary>
		/// Does nothing unless isPrimary is true. Creation happens only when CheckTableExists
		/// returns false.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			if (isPrimary)
			{
				Prepare(conn, false);
				if (!CheckTableExists(entityName))
				{
					// A new table is recorded straight away as version 1.1.
					CreateTable(1, 1);
				}


				GetTableSchema(entityName);


			}
		}
		/// <summary>
		/// Calls Prepare and then FillRoutinesTable(true), with no table work.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}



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
		/// Only idx is declared NOT NULL. The crew member and number columns can stay null.
		/// </summary>
		private void CreateTable(int majorVersion, int minorVersion)
		{
			string sql = 
				@"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[CrewAssignments](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[crewMember1] [nvarchar](100),
					[fdNum1] [int],
					[crewMember2] [nvarchar](100),
					[fdNum2] [int],
					[crewMember3] [nvarchar](100),
					[fdNum3] [int],
					[crewMember4] [nvarchar](100),
					[fdNum4] [int]
				 CONSTRAINT [PK_CrewAssignments] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				";
			ExecuteNonQuery(sql, "CreateTable");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
       #endregion IConfigureESSSystem Members
	}
}
