/*
 * Maintains the HospitalNames lookup table through numbered version steps run on every Execute. A
 * missing table is created at version 1.0 without a key. Steps 1.1 and 1.4 go through AddColumns,
 * whose only case adds a Contact column; step 1.2 seeds two names, and step 1.5 adds the clustered
 * primary key on idx. Each step runs only when CheckForUpdate reports that its version is not yet
 * recorded, and the column steps use the schema read once after creation.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace TalmeVel.SQL_Database_Management
{
    class tblHospitalNames : SqlDbMgmt
    {
        string entityName = "HospitalNames";
        string entityType = "Table";
        #region Publics
        public tblHospitalNames() { }
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);
            if (CheckTableExists(entityName) == false)
            {
                CreateTable(1, 0);
            }
            DataTable tableSchema = GetTableSchema(entityName);
            if (CheckForUpdate(entityType, entityName, 1, 1) == false)
            {
                AddColumns(tableSchema, 1, 1);
            }
            if (CheckForUpdate(entityType, entityName, 1, 2) == false)
            {
                PopulateDataSet(1, 2);
            }
            if (CheckForUpdate(entityType, entityName, 1, 4) == false)
            {
                AddColumns(tableSchema, 1, 4);
            }
            if (CheckForUpdate(entityType, entityName, 1, 5) == false)
            {
                ManageKeysAndIndices(1, 5);
            }
        }
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);

            FillRoutinesTable(true);
        }
        #endregion
        #region Privates
        private void ManageKeysAndIndices(int majorVersion, int minorVersion)
        {
            string sqlCommand = "";
            // Major 1 and minor 5 give 105, the only case; it adds PK_HospitalNames, which
            // CreateTable does not create.
            int testValue = majorVersion * 100 + minorVersion;
            switch (testValue)
            {
                case 105:
				{
					bool keyExists = TestKeyOrIndexExists(entityName, "PK_HospitalNames");
					if (keyExists == false)
					{
						sqlCommand = "ALTER TABLE " + entityName + " ADD CONSTRAINT PK_HospitalNames PRIMARY KEY CLUSTERED (idx)";
					}
					break;
				}
            }
            if (!String.IsNullOrEmpty(sqlCommand))
                ExecuteNonQuery(sqlCommand, "ManageKeysAndIndices");

            // The version is recorded even when the key already exists, so the step is not
            // retried.
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);

        }
        private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
        {
            string allCommands = "";
            int testValue = majorVersion * 100 + minorVersion;
            switch (testValue)
            {
                case 104: 
				{
					bool columnExists = SqlDbMgmt.TestColumnExists(tableSchema, "Contact");
					if (columnExists == false)                  
					{                                           
						// NOT NULL with an empty-string default lets the column be added to a
						// table that already holds rows.
						allCommands = "ALTER TABLE [dbo].[HospitalNames] ADD Contact [nvarchar] (100) NOT NULL default ''";
					}
                    break; 
				}
            }

            // The version is recorded only when a column is added; when the column already exists,
            // or the key has no case, nothing is recorded.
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
				CREATE TABLE [dbo].[HospitalNames](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[HospitalName] [nvarchar](50) NOT NULL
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
                case 102:
                    {
                        // Each name is inserted only if absent, so rerunning the step adds no
                        // duplicates; LIKE without wildcards compares the whole value.
                        string allCommands = @"if (not exists(select * from HospitalNames where HospitalName like 'No Transport'))
								insert into HospitalNames (HospitalName) values ('No Transport')";
                        ExecuteNonQuery(allCommands, "PopulateDataSet");
                        allCommands = @"if (not exists(select * from HospitalNames where HospitalName like 'Refusal'))
								insert into HospitalNames (HospitalName) values ('Refusal')";
                        ExecuteNonQuery(allCommands, "PopulateDataSet");

                        break;
                    }
            }
            // Recorded after both inserts, whether or not either row was added.
            SetVersionInfo(entityType, entityName, majV, minV);

        }
        #endregion
    }
}
