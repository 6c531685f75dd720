using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace TalmeVel.SQL_Database_Management
{
    /// <summary>
    /// Brings the ReactData table to its current shape on startup: creates the 1.0 baseline if
    /// missing, then applies each numbered step not yet recorded for this table, in ascending
    /// order.
    /// </summary>
    class tblReactData : SqlDbMgmt
    {
        string entityName = "ReactData";
        string entityType = "Table";
        public tblReactData() : base()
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
            DataTable tableSchema = GetTableSchema(entityName);

            // If the table exists, or was just created and brought to the baseline condition above, loop through update cases. These cases will only be executed once by any given
            // server in the chain by means of comparing DatabaseVersion to a table in the DB. MajorVersion should be the DbLevel of the release when this step is added, minorVersion
            // will normally start at 1 and increment with each DB change made on the development cycle. If any Update happens to have an alter for 1.0 to occur, it needs to be moved
            // up from the CreateTable procedure.

            // Required actions on every startup are lifted to the top, to make it easier for people to remember to add them to new tables.
            // If this table has or will indices and/or clustered keys, setup that up here, using CheckKeyOrIndexExists and similar functions to determine whether the setup has need to be run.
            if (!CheckForUpdate(entityType, entityName, 1, 1))
            {
                ManageKeysAndIndices(1, 1);
            }
            if (!CheckForUpdate(entityType, entityName, 1, 2))
            {
                ManageKeysAndIndices(1, 2);
            }
            if (!CheckForUpdate(entityType, entityName, 1, 3))
            {
                // Step 1.3 matches no case in PopulateDataSet, so it only records the version.
                PopulateDataSet(1, 3);
            }
            if (!CheckForUpdate(entityType, entityName, 1, 4))
            {
                // TransportType is added at 1.4 before 1.5 fills it from the REACT and xport
                // flags, and those flag columns still exist at that point, so the order matters.
                AddColumns(tableSchema, 1, 4);
            }
            if (!CheckForUpdate(entityType, entityName, 1, 5))
            {
                PopulateDataSet(1, 5);
            }
            if (!CheckForUpdate(entityType, entityName, 1, 6))
            {
                // The patient name columns are dropped only after the earlier steps, which do not
                // use them.
                DropColumn(tableSchema, 1, 6);
            }
            if (!CheckForUpdate(entityType, entityName, 1, 7))
            {
                // Step 1.7 inserts TransportType, so it must stay after step 1.4 has added that
                // column.
                PopulateDataSet(1, 7);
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

            // Steps are keyed as major*100+minor, so 1.1 is case 101; this holds only while minor
            // stays below 100.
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
            // The version is recorded even when the key or index already exists, so an existing
            // object does not cause the step to run again.
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
        void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
        {
            string sqlToExecute = "";

            switch (majorVersion * 100 + minorVersion)
            {
                case 104:
                    // tableSchema is read before any step runs, so this check sees the columns as
                    // they were at startup.
                    if (!TestColumnExists(tableSchema, "TransportType"))
                        sqlToExecute = "ALTER TABLE [dbo].[" + entityName + "] ADD TransportType [int] NOT NULL default 0";
                    break;
                default:
                    break;
            }
            // If the column already exists, no version row is written, so CheckForUpdate keeps
            // reporting step 1.4 as pending and the check runs again on every startup.
            if (!string.IsNullOrEmpty(sqlToExecute))
            {
                ExecuteNonQuery(sqlToExecute, "AddColumns");
                SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
            }
        }
        void DropColumn(DataTable tableSchema, int majorVersion, int minorVersion)
        {
            string sqlToExecute = "";

            switch (majorVersion * 100 + minorVersion)
            {
                case 106:
                    // Each column is dropped on its own, so a table that lacks one of them still
                    // loses the other.
                    if (TestColumnExists(tableSchema, "ptFirstName"))
                    {
                        sqlToExecute = "ALTER TABLE [dbo].[" + entityName + "] DROP COLUMN ptFirstName";
                        ExecuteNonQuery(sqlToExecute, "DropColumn");
                    }
                    if (TestColumnExists(tableSchema, "ptLastName"))
                    {
                        sqlToExecute = "ALTER TABLE [dbo].[" + entityName + "] DROP COLUMN ptLastName";
                        ExecuteNonQuery(sqlToExecute, "DropColumn");
                    }
                    break;
                default:
                    break;
            }
            // The version is written only if at least one column was present, so a table without
            // either column keeps this step pending.
            if (!string.IsNullOrEmpty(sqlToExecute)) SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
        void CreateTable(int majorVersion, int minorVersion)
        {
            string sqlToExecute = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[" + entityName + @"](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[eventIdx] [int] NOT NULL,
					[needsReview] [bit] NOT NULL DEFAULT 0,
					[diagnosis] [nvarchar](1024) NOT NULL,
					[issues] [nvarchar](1024) NOT NULL,
					[patientAcceptance] [int] NOT NULL DEFAULT 0,
					[ptFirstName] [varbinary](2048),
					[ptLastName] [varbinary](2048),
					[ptSubType] [nvarchar](200) NOT NULL,
					[ptType] [int] NOT NULL DEFAULT 0,
					[REACT] [bit] NOT NULL DEFAULT 0,
					[recPhysician] [nvarchar](200) NOT NULL,
					[recUnit] [nvarchar](200) NOT NULL,
					[refFacility] [nvarchar](200) NOT NULL,
					[refPhysician] [nvarchar](200) NOT NULL,
					-- [HospitalName] [nvarchar](50) NOT NULL,
					[transportTeam] [nvarchar](200) NOT NULL,
					[xportByReferrer] [bit] NOT NULL default 0,
					[xportByRhs] [bit] NOT NULL default 0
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
                case 105:
                    // The order sets priority where flags overlap: a later update wins, so
                    // xportByReferrer (4) beats xportByRhs (3), which beats REACT (2). Any row
                    // still at 0 becomes 1.
                    sqlToExecute = @"
						update ReactData set TransportType = 2 where REACT = 1
						update ReactData set TransportType = 3 where xportByRhs = 1
						update ReactData set TransportType = 4 where xportByReferrer = 1
						update ReactData set TransportType = 1 where TransportType = 0
						";
                    ExecuteNonQuery(sqlToExecute, "PopulateDataSet");
                    break;
                case 107:
                    // Adds a blank ReactData row for every MD REACT or TRAUMA activity that has
                    // none. The table variable's identity numbers the rows 1..N, and the loop
                    // walks @ctr from 1 to N. With no rows, MAX gives NULL, the while test is not
                    // true, and nothing is inserted.
                    sqlToExecute = @"
						declare @incompleteCalls table
						(
							idx int identity,
							EventIdx int
						)
						insert into @incompleteCalls(EventIdx) select a.idx from Activity a join ActivityTypes b on a.ActivityType = b.idx where ((b.abbr like 'MD REACT') or (b.abbr like 'TRAUMA'))
						and a.idx not in (select eventIdx from ReactData)
						select * from @incompleteCalls

						declare @ctr int
						declare @limit int
						declare @workingIdx int

						select @ctr = 0
						select @limit = MAX(idx) from @incompleteCalls

						while (@ctr < @limit)
						begin
							select @ctr = @ctr + 1
							select @workingIdx = EventIdx from @incompleteCalls where idx = @ctr
	
							insert into ReactData 
								(eventIdx, needsReview, diagnosis, issues, patientAcceptance, 
								ptSubType, ptType, recPhysician, recUnit, refFacility, refPhysician,
								transportTeam, TransportType) 
							values 
								(@workingIdx, 0, '', '', 0, 
								'', 0, '', '', '', '',
								'', 0)
						end";
                    ExecuteNonQuery(sqlToExecute, "PopulateDataSet");
                    break;
                default:
                    break;
            }
            // Any step number, including one with no case, is recorded as applied.
            SetVersionInfo(entityType, entityName, majV, minV);
        }
    }
}
