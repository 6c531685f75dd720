/*
 * Creates, indexes and seeds the CellProviders table, which pairs a provider name with a
 * domain-style suffix. On the primary connection, Execute creates the table when it is missing and
 * then checks version steps 1.1 to 1.4 in order. Each step runs only when CheckForUpdate returns
 * false for its version, and it records that version through SetVersionInfo. Steps 1.2 and 1.4
 * insert rows through the PopulateDataSet switch, and step 1.3 adds a nonclustered index on
 * ProviderName. Each insert is guarded by an existence check on ProviderName, so repeated runs add
 * no second row for the same name.
 */
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class tblCellProviders : SqlDbMgmt
	{
		/// <summary>
		/// Used both as the SQL table name and in the index statement, and as the version key
		/// passed to CheckForUpdate and SetVersionInfo.
		/// </summary>
		string entityName = "CellProviders";
		string entityType = "Table";
		#region IConfigureESSSystem Members

		public tblCellProviders()
		{
		}
		/// <summary>
		/// Runs only for the primary connection. The steps go in order: create at 1.0, columns at
		/// 1.1, seed rows at 1.2, index at 1.3, more rows at 1.4.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			if (isPrimary)
			{
				Prepare(conn, false);
				if (!CheckTableExists(entityName))
				{
					CreateTable(1, 0);
				}


				DataTable tableSchema = GetTableSchema(entityName);


				if (!CheckForUpdate(entityType, entityName, 1, 1))
				{
					AddColumns(tableSchema, 1, 1);
				}

                // Seeding at 1.2 needs the table that was created at 1.0.
                if (!CheckForUpdate(entityType, entityName, 1, 2))
                {
                    PopulateDataSet(1, 2);
                }

				// The index step follows the first seeding, so the index is built over rows that
				// are already present.
				if (!CheckForUpdate(entityType, entityName, 1, 3))
				{
					ManageKeysAndIndices(1, 3);
				}

				// The second seeding step adds two rows through case 104 of PopulateDataSet.
				if (!CheckForUpdate(entityType, entityName, 1, 4))
				{
					PopulateDataSet(1, 4);
				}


			}
		}

        /// <summary>
        /// Calls Prepare and then FillRoutinesTable(true). No table or version work happens here.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }
		/// <summary>
		/// Builds an index command for version 1.3 and records the version whether or not a command
		/// ran.
		/// </summary>
		private void ManageKeysAndIndices(int majorVersion, int minorVersion)
		{
			string cmd = "";

			// (1, 3) gives 1*100+3 = 103, the only number that builds a command.
			int number = majorVersion * 100 + minorVersion;

			if (number == 103)
			{
				// The CREATE INDEX is skipped when TestKeyOrIndexExists finds IX_CellProviders_1.
				// Without this check, a second run would try to create an index name that is
				// already taken.
				if (!TestKeyOrIndexExists(entityName, "IX_CellProviders_1"))
				{
					cmd = "CREATE NONCLUSTERED INDEX IX_CellProviders_1 ON " + entityName + "(ProviderName)";
				}
			}

			if (!string.IsNullOrEmpty(cmd))
			{
				ExecuteNonQuery(cmd, "ManageKeysAndIndices");
			}
			// Reached on every path, so 1.3 is recorded even when the index already existed and
			// cmd stayed empty.
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		/// <summary>
		/// The command and version record run only when cmd holds text.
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
		/// The table has no key or identity column, and both columns are NOT NULL. ProviderName
		/// gets an index later, at step 1.3.
		/// </summary>
		private void CreateTable(int majorVersion, int minorVersion)
		{
			string sql = 
				@"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[CellProviders](
					[ProviderName] [nvarchar](50) NOT NULL,
					[ProviderSuffix] [nvarchar](50) NOT NULL
				) ON [PRIMARY]
				";
			ExecuteNonQuery(sql, "CreateTable");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}

		/// <summary>
		/// Sends the inserts for one version step, picked by majV*100+minV, and then records that
		/// version.
		/// </summary>
		private void PopulateDataSet(int majV, int minV)
		{
			string sql;
			int number = majV * 100 + minV;
			switch (number)
			{
			// Version 1.2 inserts 24 provider rows. Each one is skipped when a row with the same
			// ProviderName already exists.
			case 102:
				sql = @"if (not exists(select * from CellProviders where ProviderName like 'AT&T Wireless'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('AT&T Wireless', 'txt.att.net')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CellProviders where ProviderName like 'Cingular'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('Cingular', 'cingular.com')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CellProviders where ProviderName like 'BellSouth'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('BellSouth', 'bellsouth.cl')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CellProviders where ProviderName like 'Bluegrass Cellular'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('Bluegrass Cellular', 'sms.bluecell.com')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CellProviders where ProviderName like 'Boost Mobile'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('Boost Mobile', 'myboostmobile.com')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CellProviders where ProviderName like 'Cellcomm'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('Cellcomm', 'cellcom.quiktxt.com')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CellProviders where ProviderName like 'Cellular South'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('Cellular South', 'csouth1.com')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CellProviders where ProviderName like 'Centennial Wireless'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('Centennial Wireless', 'cwemail.com')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CellProviders where ProviderName like 'Cincinnati Bell'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('Cincinnati Bell', 'gocbw.com')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CellProviders where ProviderName like 'Cleartalk Wireless'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('Cleartalk Wireless', 'sms.cleartalk.us')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CellProviders where ProviderName like 'Cricket'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('Cricket', 'sms.mycricket.com')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CellProviders where ProviderName like 'Edge Wireless'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('Edge Wireless', 'sms.edgewireless.com')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CellProviders where ProviderName like 'Golden State Cellular'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('Golden State Cellular', 'gscsms.com')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CellProviders where ProviderName like 'MetroPCS'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('MetroPCS', 'mymetropcs.com')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CellProviders where ProviderName like 'Nextel'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('Nextel', 'messaging.nextel.com')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CellProviders where ProviderName like 'O2'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('O2', 'mobile.celloneusa.com')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CellProviders where ProviderName like 'Simple Mobile'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('Simple Mobile', 'smtext.com')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CellProviders where ProviderName like 'South Central Communications'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('South Central Communications', 'rinasms.com')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CellProviders where ProviderName like 'Sprint (PCS)'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('Sprint (PCS)', 'messaging.sprintpcs.com')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CellProviders where ProviderName like 'Straight Talk'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('Straight Talk', 'vtext.com')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CellProviders where ProviderName like 'T-Mobile'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('T-Mobile', 'tmomail.net')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CellProviders where ProviderName like 'US Cellular'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('US Cellular', 'email.uscc.net')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				// This suffix is also inserted for an earlier provider, so ProviderSuffix values
				// can repeat even though each ProviderName is checked.
				sql = @"if (not exists(select * from CellProviders where ProviderName like 'Verizon Wireless'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('Verizon Wireless', 'vtext.com')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CellProviders where ProviderName like 'Virgin Mobile'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('Virgin Mobile', 'vmobl.com')";
				ExecuteNonQuery(sql, "PopulateDataSet");
				break;
			// Version 1.4 gives 1*100+4 = 104 and adds two more rows, guarded by ProviderName in
			// the same way as before.
			case 104:
				sql = @"if (not exists(select * from CellProviders where ProviderName like 'US Cellular MMS'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('US Cellular MMS', 'mms.uscc.net')";
				ExecuteNonQuery(sql, "PopulateDataSet");

				sql = @"if (not exists(select * from CellProviders where ProviderName like 'Verizon Wireless MMS'))
								insert into CellProviders (ProviderName, ProviderSuffix) values ('Verizon Wireless MMS', 'vzwpix.com')";
				ExecuteNonQuery(sql, "PopulateDataSet");
				break;
			}
			// Runs after the switch for any number, so a version with no case is recorded without
			// inserting anything.
			SetVersionInfo(entityType, entityName, majV, minV); 
		}
       #endregion IConfigureESSSystem Members
	}
}
