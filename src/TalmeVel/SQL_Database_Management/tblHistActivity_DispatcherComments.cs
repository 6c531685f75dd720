/*
 * Creates the HistActivity_DispatcherComments table at version 1.0 on any database the
 * two-argument Execute is given. The versioned Execute applies change 101, a nonclustered index on
 * ActivityID. That change runs only when CheckForUpdate returns false for version 1.1, and
 * ManageKeysAndIndices records 1.1 whether or not it had to build the index.
 */
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace TalmeVel.SQL_Database_Management
{
	internal class tblHistActivity_DispatcherComments : SqlDbMgmt
	{
		string entityName = "HistActivity_DispatcherComments";
		string entityType = "Table";

		public tblHistActivity_DispatcherComments() : base()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);

			if (!CheckTableExists(entityName))
			{
				// need to create the table
				CreateTable(1, 0);
			}

			// get the definition of the table so we can check individual columns
			GetTableSchema(entityName);
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);

			// get the definition of the table so we can check individual columns
			GetTableSchema(entityName);

			// Only change 101 is handled; any other number leaves the table unchanged.
			if (changeNumber == 101)
			{
				if (!CheckForUpdate(entityType, entityName, 1, 1))
				{
					ManageKeysAndIndices(1, 1);
				}
			}
		}

		private void UpdateTable(int majorVersion, int minorVersion)
		{
			string script = "";

			if (!string.IsNullOrEmpty(script))
			{
				ExecuteNonQuery(script, "UpdateTable");
			}

			// MUST call SetVersionInfo for this version!!!!!!!!!!!!!!!!!
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		private void ManageKeysAndIndices(int majorVersion, int minorVersion)
		{
			string script = "";

			int changeNumber = (majorVersion * 100) + minorVersion;
			switch (changeNumber)
			{
				case 101:
					// If an index with this name already exists, the script stays empty, nothing
					// runs, and only the version is recorded.
					if (!TestKeyOrIndexExists(entityName, "IX_" + entityName + "_1"))
					{
						script = "CREATE NONCLUSTERED INDEX " + "IX_" + entityName + "_1" +
							" ON " + entityName + "(ActivityID)";
					}
					break;
			}

			if (!string.IsNullOrEmpty(script))
			{
				ExecuteNonQuery(script, "ManageKeysAndIndices");
			}

			// MUST call SetVersionInfo for this version!!!!!!!!!!!!!!!!!
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
		{
		}

		private void CreateTable(int majorVersion, int minorVersion)
		{
			StringBuilder sb = new StringBuilder();

			// The table has no primary key or identity, and idx and ActivityID are NOT NULL
			// without defaults, so every insert has to supply both; several comment rows may share
			// one ActivityID.
			sb.Append("\r\n\t\t\t\tCREATE TABLE [dbo].[" + entityName + "](\r\n" +
				"\t\t\t\t\t[idx] [int] NOT NULL,\r\n" +
				"\t\t\t\t\t[ActivityID] [int] NOT NULL,\r\n" +
				"\t\t\t\t\t[Comment] [nvarchar](max) NULL\r\n" +
				"\t\t\t\t) ON [PRIMARY]\r\n\t\t\t\t");

			ExecuteNonQuery(sb.ToString(), "CreateTable");

			// MUST call SetVersionInfo for this version!!!!!!!!!!!!!!!!!
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
