/*
 * Creates the InData_StatesTerritories table of code and description pairs and refills it from a
 * text resource embedded in the assembly. Only primary calls act. The table is created at version
 * 1.0 when it is missing. Then, when CheckForUpdate reports false for 1.2, every row is deleted
 * and each line of the resource is run as its own SQL statement. SetVersionInfo records each step
 * for the same entity.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.IO;
using System.Reflection;

namespace TalmeVel.SQL_Database_Management
{
	internal class tblStateTerritoryData : SqlDbMgmt
	{
		private string entityName = "InData_StatesTerritories";
		private string entityType = "Table";

		public tblStateTerritoryData() : base()
		{
		}
		/// <summary>
		/// Non-primary calls do nothing, so the reload happens only through the primary connection.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			if(isPrimary == true)
			{
				Prepare(conn, false);

				if(CheckTableExists(entityName) == false)
				{
					CreateTable(1, 0);
				}

				GetTableSchema(entityName);

				if(CheckForUpdate(entityType, entityName, 1, 2) == false)
				{
					PopulateDataSet(1, 2);
				}
			}
		}



		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}


		private void PopulateDataSet(int majV, int minV)
		{
			string sql;
			// For the only handled step, 1 * 100 + 2 = 102.
			int VersionKey = majV * 100 + minV;
			switch (VersionKey)
			{
				case 102:
					// Clearing the table first lets a reload replace the data instead of adding a
					// second copy of every row.
					sql = "delete from inData_StatesTerritories";
					ExecuteNonQuery(sql, "PopulateDataSet");
					sql = @"
						";
					// If no resource with this exact name is embedded, GetManifestResourceStream
					// returns null and the StreamReader constructor throws.
					StreamReader sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("TalmeVel.StateTerritoryData.txt"));

					bool bEOF = false;
					do
					{
						try
						{
							string line = sr.ReadLine();
							// Reading stops at the first empty line as well as at end of stream,
							// where ReadLine returns null, so no line after a blank one is
							// executed.
							if(string.IsNullOrEmpty(line) == false)
							{
								// Each non-empty line is trimmed and executed as one complete
								// statement, in file order.
								sql = line.Trim();
								ExecuteNonQuery(sql, "PopulateDataSet");
							}
							else
								bEOF = true;
						}
						catch(IOException)
						{
							// An IOException while reading ends the loop instead of propagating,
							// and the version below is still recorded.
							bEOF = true;
						}

					} while (bEOF == false);

					break;
			}

			SetVersionInfo(entityType, entityName, majV, minV);
		}

		private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
		{
			string sql = "";
			int VersionKey = majorVersion * 100 + minorVersion;
			switch(VersionKey)
			{
			}
			if(string.IsNullOrEmpty(sql) == false)
			{
				ExecuteNonQuery(sql, "AddColumns");
				SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
			}
		}
		private void CreateTable(int majorVersion, int minorVersion)
		{
			string sql = @"
					CREATE TABLE [dbo].[InData_StatesTerritories](
						[Code] [nchar](10) NOT NULL,
						[Description] [nvarchar](50) NOT NULL
					) ON [PRIMARY]
				";

			ExecuteNonQuery(sql, "CreateTable");

			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
