using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace TalmeVel.SQL_Database_Management
{
    /// <summary>
    /// Creates the ReactPatientSubType lookup table and seeds its three default subtypes once.
    /// </summary>
    class tblReactPatientSubType : SqlDbMgmt
    {
        string entityName = "ReactPatientSubType";
        string entityType = "Table";
        public tblReactPatientSubType() : base()
        {
        }
        override public void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn);              // Prepare uses the connection and the gSS.CurrentDatabaseVersion global to build tables to accommodate the DB updates
            // If the table doesn't exist, create it and provide a full set of baseline data. After using this routine to create a baseline, review the view that's printed out
            // to make sure all the columns are handled properly and add any that aren't. (The cuts-and-pastes will often do the wrong thing with plurals, or may be missing some...)
            if (!CheckTableExists(entityName))
            {
                CreateTable(majorVersion: 1, minorVersion: 0);
            }
            GetTableSchema(entityName);

            // If the table exists, or was just created and brought to the baseline condition above, loop through update cases. These cases will only be executed once by any given
            // server in the chain by means of comparing DatabaseVersion to a table in the DB. MajorVersion should be the DbLevel of the release when this step is added, minorVersion
            // will normally start at 1 and increment with each DB change made on the development cycle. If any Update happens to have an alter for 1.0 to occur, it needs to be moved
            // up from the CreateTable procedure.
            if (!CheckForUpdate(entityType, entityName, 1, 1))
            {
                // The seed inserts have no existence check, so the version record for 1.1 is the
                // only thing that prevents duplicate rows.
                PopulateDataSet(1, 1);
            }
        }

        // If you have Update files that affect tables you have to change, this override will call the base procedure to run them
        override public void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn);

            FillRoutinesTable(true);                        // Whether or not changes are made to this table, be sure all the routines are in place...
        }
        
        // Helper routines
        void ManageKeysAndIndices(int majorVersion, int minorVersion)
        {
            string sqlToExecute = "";

            switch (majorVersion * 100 + minorVersion)
            {
                case 101:
                    if (!TestKeyOrIndexExists(entityName, "PK_ReactData"))
                    {
                        sqlToExecute = "ALTER TABLE " + entityName + " ADD CONSTRAINT PK_ReactData PRIMARY KEY CLUSTERED (idx)";
                    }
                    break;
                case 102:
                    if (!TestKeyOrIndexExists(entityName, "IX_ReactData_1"))
                    {
                        sqlToExecute = "CREATE NONCLUSTERED INDEX IX_ReactData_1 ON ReactData(eventIdx)";
                    }
                    break;
            }
            if (!string.IsNullOrEmpty(sqlToExecute)) ExecuteNonQuery(sqlToExecute, "ManageKeysAndIndices");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
        void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
        {
        }
        void CreateTable(int majorVersion, int minorVersion)
        {
            // This table has no primary key, and none is added by any step that Execute runs.
            string sqlToExecute = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[" + entityName + @"](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[ptSubType] [nvarchar](200) NOT NULL,
				) ON [PRIMARY]
				";
            ExecuteNonQuery(sqlToExecute, "CreateTable");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
        void PopulateDataSet(int majV, int minV)
        {
            string sqlToExecute;

            switch (majV * 100 + minV)
            {
                case 101:
                    // Each value is its own statement. If one fails, the earlier rows stay, and
                    // the version is not recorded because of the failure.
                    sqlToExecute = "insert into ReactPatientSubType (ptSubType) values ('Medical')";
                    ExecuteNonQuery(sqlToExecute, "PopulateDataSet");
                    sqlToExecute = "insert into ReactPatientSubType (ptSubType) values ('Trauma')";
                    ExecuteNonQuery(sqlToExecute, "PopulateDataSet");
                    sqlToExecute = "insert into ReactPatientSubType (ptSubType) values ('Cardiac')";
                    ExecuteNonQuery(sqlToExecute, "PopulateDataSet");
                    break;
                default:
                    break;
            }
            SetVersionInfo(entityType, entityName, majV, minV);
        }
    }
}
