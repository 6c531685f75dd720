using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace TalmeVel.SQL_Database_Management
{
    /// <summary>
    /// Creates ResponseButtons, linked to ResponseTypes, and seeds the default button layout.
    /// </summary>
    class tblResponseButtons : SqlDbMgmt
    {
        string entityName = "ResponseButtons";
        string entityType = "Table";
        public tblResponseButtons() : base() { }
        override public void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn);              // Prepare uses the connection and the gSS.CurrentDatabaseVersion global to build tables to accommodate the DB updates
            // If the table doesn't exist, create it and provide a full set of baseline data. After using this routine to create a baseline, review the view that's printed out
            // to make sure all the columns are handled properly and add any that aren't. (The cuts-and-pastes will often do the wrong thing with plurals, or may be missing some...)
            if (!CheckTableExists(entityName))
            {
                CreateTable(majorVersion: 1, minorVersion: 0);
            }
            DataTable tableSchema = GetTableSchema(entityName);

            // If the table exists, or was just created and brought to the baseline condition above, loop through update cases. These cases will only be executed once by any given
            // server in the chain by means of comparing DatabaseVersion to a table in the DB. MajorVersion should be the DbLevel of the release when this step is added, minorVersion
            // will normally start at 1 and increment with each DB change made on the development cycle. If any Update happens to have an alter for 1.0 to occur, it needs to be moved
            // up from the CreateTable procedure.
            if (!CheckForUpdate(entityType, entityName, 1, 1))
            {
                AddColumns(tableSchema, 1, 1);
            }
            if (!CheckForUpdate(entityType, entityName, 1, 2))
            {
                PopulateDataSet(1, 2);
            }
        }

        // If you have Update files that affect tables you have to change, this override will call the base procedure to run them
        override public void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn);

            FillRoutinesTable(true);                        // Whether or not changes are made to this table, be sure all the routines are in place...
        }

        // Helper routines
        void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
        {
            string sqlToExecute = "";

            switch (majorVersion * 100 + minorVersion)
            {
                default:
                    break;
            }
            if (!string.IsNullOrEmpty(sqlToExecute))
            {
                ExecuteNonQuery(sqlToExecute, "AddColumns");
                SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
            }
        }
        void CreateTable(int majorVersion, int minorVersion)
        {
            // ResponseTypes must already exist when this runs, or the foreign key creation fails.
            // The table has no key, so the seed guards work by name instead.
            string sqlToExecute = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[" + entityName + @"](
					[DisplayPos] [int] NOT NULL,
					[ButtonName] [nvarchar](50) NOT NULL,
					[ResponseType] [int] NOT NULL
				) ON [PRIMARY]
				ALTER TABLE [dbo].[ResponseButtons]  WITH CHECK ADD  CONSTRAINT [FK_ResponseButtons_ResponseTypes] FOREIGN KEY([ResponseType])
				REFERENCES [dbo].[ResponseTypes] ([idx])
				ALTER TABLE [dbo].[ResponseButtons] CHECK CONSTRAINT [FK_ResponseButtons_ResponseTypes]
				";
            // If the script fails after CREATE TABLE, the table remains while no 1.0 version is
            // written. The next start then skips creation because the table exists.
            ExecuteNonQuery(sqlToExecute, "CreateTable");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
        void PopulateDataSet(int majV, int minV)
        {
            string sqlToExecute;

            switch (majV * 100 + minV)
            {
                // ResponseType values 1 to 9 must match existing ResponseTypes.idx rows, or the
                // foreign key rejects the insert. Each button is guarded by name, so rerunning the
                // step adds none twice.
                case 102:
                    sqlToExecute = @"if (not exists(select * from ResponseButtons where ButtonName like 'Police'))
								insert into ResponseButtons (DisplayPos, ButtonName, ResponseType) values (1, 'Police', 1)";
                    ExecuteNonQuery(sqlToExecute, "PopulateDataSet");
                    sqlToExecute = @"if (not exists(select * from ResponseButtons where ButtonName like 'County'))
								insert into ResponseButtons (DisplayPos, ButtonName, ResponseType) values (2, 'County', 2)";
                    ExecuteNonQuery(sqlToExecute, "PopulateDataSet");
                    sqlToExecute = @"if (not exists(select * from ResponseButtons where ButtonName like 'State'))
								insert into ResponseButtons (DisplayPos, ButtonName, ResponseType) values (3, 'State', 3)";
                    ExecuteNonQuery(sqlToExecute, "PopulateDataSet");
                    sqlToExecute = @"if (not exists(select * from ResponseButtons where ButtonName like 'Electric'))
								insert into ResponseButtons (DisplayPos, ButtonName, ResponseType) values (4, 'Electric', 4)";
                    ExecuteNonQuery(sqlToExecute, "PopulateDataSet");
                    sqlToExecute = @"if (not exists(select * from ResponseButtons where ButtonName like 'Gas'))
								insert into ResponseButtons (DisplayPos, ButtonName, ResponseType) values (5, 'Gas', 5)";
                    ExecuteNonQuery(sqlToExecute, "PopulateDataSet");
                    sqlToExecute = @"if (not exists(select * from ResponseButtons where ButtonName like 'Water'))
								insert into ResponseButtons (DisplayPos, ButtonName, ResponseType) values (6, 'Water', 6)";
                    ExecuteNonQuery(sqlToExecute, "PopulateDataSet");
                    sqlToExecute = @"if (not exists(select * from ResponseButtons where ButtonName like 'Other'))
								insert into ResponseButtons (DisplayPos, ButtonName, ResponseType) values (7, 'Other', 7)";
                    ExecuteNonQuery(sqlToExecute, "PopulateDataSet");
                    sqlToExecute = @"if (not exists(select * from ResponseButtons where ButtonName like 'Chaplain'))
								insert into ResponseButtons (DisplayPos, ButtonName, ResponseType) values (8, 'Chaplain', 8)";
                    ExecuteNonQuery(sqlToExecute, "PopulateDataSet");
                    // Helicopter appears twice, at positions 9 and 10, both with type 9. The guard
                    // therefore also checks DisplayPos so that both rows are inserted.
                    sqlToExecute = @"if (not exists(select * from ResponseButtons where ButtonName like 'Helicopter' and DisplayPos = 9))
								insert into ResponseButtons (DisplayPos, ButtonName, ResponseType) values (9, 'Helicopter', 9)";
                    ExecuteNonQuery(sqlToExecute, "PopulateDataSet");
                    sqlToExecute = @"if (not exists(select * from ResponseButtons where ButtonName like 'Helicopter' and DisplayPos = 10))
								insert into ResponseButtons (DisplayPos, ButtonName, ResponseType) values (10, 'Helicopter', 9)";
                    ExecuteNonQuery(sqlToExecute, "PopulateDataSet");
                    break;
                default:
                    break;
            }
            SetVersionInfo(entityType, entityName, majV, minV);
        }
    }
}
