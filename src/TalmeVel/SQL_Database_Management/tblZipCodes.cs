/*
 * Creates and upgrades the ZipCodes table, on the primary connection only. The two-argument
 * Execute creates the table as 1.0, then applies steps 1.3 to 1.10 in order, each only when
 * CheckForUpdate returns false for it: a primary key, three indexes, three location columns, a
 * fourth index and a data step. The three-argument Execute applies on-demand changes chosen by
 * changeNumber: 112 reloads all rows from a resource embedded in the executing assembly, and 113
 * adds one more index.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Reflection;
using System.IO;

namespace TalmeVel.SQL_Database_Management
{
	class tblZipCodes : SqlDbMgmt
	{
		private string entityName = "ZipCodes";
		private string entityType = "Table";

		public tblZipCodes()
		{
        }

		/// <summary>
		/// Always executed.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			if (isPrimary)
			{
				Prepare(conn,false);

				if (!CheckTableExists(entityName))
				{
					CreateTable(1, 0);
				}

				// The schema is captured once, before steps 1.3 to 1.6, which change only keys and
				// indexes, so AddColumns still sees the current columns.
				DataTable tableSchema = GetTableSchema(entityName);

				if (!CheckForUpdate(entityType, entityName, 1, 3))
				{
					ManageKeysAndIndices(1, 3);
				}

				if (!CheckForUpdate(entityType, entityName, 1, 4))
				{
					ManageKeysAndIndices(1, 4);
				}

				if (!CheckForUpdate(entityType, entityName, 1, 5))
				{
					ManageKeysAndIndices(1, 5);
				}

				if (!CheckForUpdate(entityType, entityName, 1, 6))
				{
					ManageKeysAndIndices(1, 6);
				}

				if (!CheckForUpdate(entityType, entityName, 1, 7))
				{
					AddColumns(tableSchema, 1, 7);
				}

				if (!CheckForUpdate(entityType, entityName, 1, 9))
				{
					ManageKeysAndIndices(1, 9);
				}

				// PopulateDataSet has no case for 110, so this step only records version 1.10.
				if (!CheckForUpdate(entityType, entityName, 1, 10))
				{
					PopulateDataSet(1, 10);
				}
			}
		}

		/// <summary>
		/// Only executed if stored procedures need to be replaced in a datase.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			if (isPrimary)
			{
				Prepare(conn,false);
				this.FillRoutinesTable(true);

				// changeNumber uses the same major*100+minor code as the version it applies, e.g.
				// 113 runs step 1.13; any other number only refreshes routines.
				switch (changeNumber)
				{
					case 112:

						if (!CheckForUpdate(entityType, entityName, 1, 12))
						{
							PopulateDataSet(1, 12);
						}

						break;

					case 113:
						if (!CheckForUpdate(entityType, entityName, 1, 13))
						{
							ManageKeysAndIndices(1, 13);
						}
						break;
				}
			}
		}

		private void ManageKeysAndIndices(int majorVersion, int minorVersion)
		{
			string queryText = "";

			// Every case checks that the key or index name is absent before building DDL, so a
			// rerun leaves queryText empty and executes nothing.
			switch (majorVersion * 100 + minorVersion)
			{
				case 103:
					if (!this.TestKeyOrIndexExists(this.entityName, "PK_ZipCodes"))
					{
						// CreateTable makes the table without a primary key, so the clustered key
						// on idx is added here as step 1.3.
						queryText = "ALTER TABLE " + this.entityName + " ADD CONSTRAINT PK_ZipCodes PRIMARY KEY CLUSTERED (idx)";
					}
					break;

				case 104:
					if (!this.TestKeyOrIndexExists(this.entityName, "IX_ZipCodes_1"))
					{
						queryText = "CREATE NONCLUSTERED INDEX IX_ZipCodes_1 ON " + this.entityName + "(ZipCode)";
					}
					break;

				case 105:
					if (!this.TestKeyOrIndexExists(this.entityName, "IX_ZipCodes_2"))
					{
						queryText = "CREATE NONCLUSTERED INDEX IX_ZipCodes_2 ON " + this.entityName + "(ZipCode desc)";
					}
					break;

				case 106:
					if (!this.TestKeyOrIndexExists(this.entityName, "IX_ZipCodes_3"))
					{
						queryText = "CREATE NONCLUSTERED INDEX IX_ZipCodes_3 ON " + this.entityName + "(FullZipCode, LocationType)";
					}
					break;

				case 109:
					if (!this.TestKeyOrIndexExists(this.entityName, "IX_ZipCodes_4"))
					{
						queryText = "CREATE NONCLUSTERED INDEX IX_ZipCodes_4 ON " + this.entityName + "(InRange desc, FullZipCode, LocationType)";
					}
					break;

				case 113:
					if (!this.TestKeyOrIndexExists(this.entityName, "IX_ZipCodes_5"))
					{
						queryText = "CREATE NONCLUSTERED INDEX IX_ZipCodes_5 ON " + this.entityName + "( [InRange],[LocationType] ) INCLUDE([City])";
					}
					break;
			}

			if (!string.IsNullOrEmpty(queryText))
			{
				this.ExecuteNonQuery(queryText, "ManageKeysAndIndices");
			}

			// The version is recorded even when the key or index already existed and nothing ran.
			SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);

		}

		private void PopulateDataSet(int majV, int minV)
		{
			string queryText;

			int testCode = majV * 100 + minV;

			switch (testCode)
			{
				case 112:
					// All existing rows are removed first, so the load replaces the table contents
					// instead of adding to them.
					queryText = "delete from ZipCodes";
					this.ExecuteNonQuery(queryText, "PopulateDataSet");

					Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();

					System.IO.StreamReader file = new System.IO.StreamReader(
						thisExe.GetManifestResourceStream("WELRITRO.BL.Data.SqlData.ZipCodeData.txt"));

					bool fileAtEnd = false;
					int lineCount = 0;
					queryText = "";

					// Non-empty lines are trimmed and joined with CRLF into a batch that is sent
					// every 50 lines; an empty line or the end of the stream sends the remainder
					// and stops. A 120-line resource runs batches of 50 and 50 inside the loop,
					// and the last 20 run when ReadLine returns null.
					do
					{
						try
						{
							string nextLine = file.ReadLine();

							if (!string.IsNullOrEmpty(nextLine))
							{
								queryText = queryText + "\r\n" + nextLine.Trim();
								lineCount++;
							}
							else
							{
								if (!string.IsNullOrEmpty(queryText))
								{
									this.ExecuteNonQuery(queryText, "PopulateDataSet");
									fileAtEnd = true;
								}
								else
								{
									fileAtEnd = true;
								}
							}

							if (lineCount >= 50)
							{
								this.ExecuteNonQuery(queryText, "PopulateDataSet");
								queryText = "";
								lineCount = 0;
							}
						}
						catch (IOException)
						{
							// On a read error, the lines gathered so far are sent before stopping.
							if (lineCount > 0)
							{
								this.ExecuteNonQuery(queryText, "PopulateDataSet");
							}

							fileAtEnd = true;
						}
					}
					while (!fileAtEnd);

					break;
			}

			SetVersionInfo(this.entityType, this.entityName, majV, minV);
		}

		private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string queryText = "";

			int iversion = majorVersion * 100 + minorVersion;

			// Only 107 is handled: Lat, Long and InRange (defaulting to 1) are added together,
			// guarded by the Lat column alone.
			if (iversion == 107)
			{
				if (!SqlDbMgmt.TestColumnExists(tableSchema, "Lat"))
				{
					queryText =
						@"
							ALTER TABLE [dbo].[ZipCodes] ADD Lat [float]
							ALTER TABLE [dbo].[ZipCodes] ADD Long [float]
							ALTER TABLE [dbo].[ZipCodes] ADD InRange [bit] default 1";
				}
			}

			// Unlike ManageKeysAndIndices, this records the version only when a query ran.
			if (!string.IsNullOrEmpty(queryText))
			{
				this.ExecuteNonQuery(queryText, "AddColumns");
				SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
			}
		}

		private void CreateTable(int majorVersion, int minorVersion)
		{
			string queryText = @"
				CREATE TABLE [dbo].[ZipCodes](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[ZipCode] [int] NULL,
					[FullZipCode] [nvarchar](5) NULL,
					[ZipCodeType] [nvarchar](255) NULL,
					[City] [nvarchar](255) NULL,
					[State] [nvarchar](255) NULL,
					[LocationType] [nvarchar](255) NULL
				) ON [PRIMARY]
				";
			this.ExecuteNonQuery(queryText, "CreateTable");
			SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
		}
    }

}
