/*
 * Maintains HistActivity_Vehicle, which the two-argument Execute creates at version 1.0 on any
 * database it is given. The versioned Execute splits a change number into major and minor versions
 * and sends 101 to 105 to ManageKeysAndIndices. Change 101 handles the primary key on idx, and 102
 * to 105 add nonclustered indexes on Activity and VehicleID. Each change runs only when
 * CheckForUpdate returns false for it, and the handler records the version even when the key or
 * index was already there.
 */
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace TalmeVel.SQL_Database_Management
{
	internal class tblHistActivity_Vehicle : SqlDbMgmt
	{
		string entityName = "HistActivity_Vehicle";
		string entityType = "Table";

		public tblHistActivity_Vehicle() : base()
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

			// For example, 104 gives majV 1 and minV 4; a number outside 101 to 105 matches no
			// case and does nothing.
			int majV = changeNumber / 100;
			int minV = changeNumber % 100;

			switch (changeNumber)
			{
				case 101:
				case 102:
				case 103:
				case 104:
				case 105:
					if (!CheckForUpdate(entityType, entityName, majV, minV))
					{
						ManageKeysAndIndices(majV, minV);
					}
					break;
			}
		}

		private void ModifyData(int majorVersion, int minorVersion)
		{
		}

		private void ManageKeysAndIndices(int majorVersion, int minorVersion)
		{
			string script = "";

			int changeNumber = (majorVersion * 100) + minorVersion;
			switch (changeNumber)
			{
				case 101:
					// CreateTable already defines PK_HistActivity_Vehicle, so on a table it built
					// this finds the key, builds no script and only records version 1.1.
					if (!TestKeyOrIndexExists(entityName, "PK_" + entityName))
					{
						script = "ALTER TABLE " + entityName + " ADD CONSTRAINT PK_" +
							entityName + " PRIMARY KEY CLUSTERED (idx)";
					}
					break;
				case 102:
					if (!TestKeyOrIndexExists(entityName, "IX_" + entityName + "_1"))
					{
						// Index names IX_HistActivity_Vehicle_1 to _4 follow changes 102 to 105.
						// Each is skipped by name alone, whatever columns an existing index with
						// that name has.
						script = "CREATE NONCLUSTERED INDEX " + "IX_" + entityName + "_1" +
							" ON " + entityName + "(Activity)";
					}
					break;
				case 103:
					if (!TestKeyOrIndexExists(entityName, "IX_" + entityName + "_2"))
					{
						script = "CREATE NONCLUSTERED INDEX " + "IX_" + entityName + "_2" +
							" ON " + entityName + "(Activity desc)";
					}
					break;
				case 104:
					if (!TestKeyOrIndexExists(entityName, "IX_" + entityName + "_3"))
					{
						script = "CREATE NONCLUSTERED INDEX " + "IX_" + entityName + "_3" +
						" ON " + entityName + " (VehicleID)";
					}
					break;
				case 105:
					if (!TestKeyOrIndexExists(entityName, "IX_" + entityName + "_4"))
					{
						// INCLUDE stores Activity, Alias and HospitalName in the index leaf level,
						// so lookups by VehicleID can return them without reading the clustered
						// table.
						script = "CREATE NONCLUSTERED INDEX " + "IX_" + entityName + "_4" +
						" ON " + entityName + " (VehicleID) INCLUDE(Activity, Alias, HospitalName)";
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

			// idx, Activity and VehicleID are NOT NULL without defaults, so every insert has to
			// supply them, while Hospital, MoveUp, crewList and HospitalName fall back to defaults
			// when they are left out.
			sb.Append("\r\n\t\t\t\tCREATE TABLE [dbo].[" + entityName + "](\r\n" +
				"\t\t\t\t\t[idx] [int] NOT NULL,\r\n" +
				"\t\t\t\t\t[Activity] [int] NOT NULL,\r\n" +
				"\t\t\t\t\t[VehicleID] [int] NOT NULL,\r\n" +
				"\t\t\t\t\t[T_10_8] [datetime] NULL,\r\n" +
				"\t\t\t\t\t[T_10_23] [datetime] NULL,\r\n" +
				"\t\t\t\t\t[T_10_8_H] [datetime] NULL,\r\n" +
				"\t\t\t\t\t[T_10_23_H] [datetime] NULL,\r\n" +
				"\t\t\t\t\t[T_10_19] [datetime] NULL,\r\n" +
				"\t\t\t\t\t[T_10_96] [datetime] NULL,\r\n" +
				"\t\t\t\t\t[StartMileage] [float] NULL,\r\n" +
				"\t\t\t\t\t[EndMileage] [float] NULL,\r\n" +
				"\t\t\t\t\t[Hospital] [int] NOT NULL DEFAULT ((0)),\r\n" +
				"\t\t\t\t\t[MoveUp] [bit] NOT NULL DEFAULT ((0)),\r\n" +
				"\t\t\t\t\t[Alias] [nchar](10) NULL,\r\n" +
				"\t\t\t\t\t[crewList] [nchar](800) NOT NULL DEFAULT (''),\r\n" +
				"\t\t\t\t\t[HospitalName] [nvarchar](200) NOT NULL DEFAULT (''),\r\n" +
				"\t\t\t\t CONSTRAINT [PK_" + entityName + "] PRIMARY KEY CLUSTERED \r\n" +
				"\t\t\t\t(\r\n" +
				"\t\t\t\t\t[idx] ASC\r\n" +
				"\t\t\t\t)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]\r\n" +
				"\t\t\t\t) ON [PRIMARY]\r\n\t\t\t\t");

			ExecuteNonQuery(sb.ToString(), "CreateTable");

			// MUST call SetVersionInfo for this version!!!!!!!!!!!!!!!!!
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
