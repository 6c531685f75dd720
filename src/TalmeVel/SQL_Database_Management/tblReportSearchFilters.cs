using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace TalmeVel.SQL_Database_Management
{
    /// <summary>
    /// Creates the saved report search filter table. This is done only on the primary server and
    /// has no numbered update steps.
    /// </summary>
    class tblReportSearchFilters : SqlDbMgmt
    {
        string entityName = "ReportSearchFilters";
        string entityType = "Table";
        public tblReportSearchFilters() : base()
        {
        }
        override public void Execute(SqlConnection conn, bool isPrimary)
        {
            //Only Primary Server needs to connect to setup these tables (non-primary setups only needed to update routines)
            if (isPrimary)
            {
                Prepare(conn);              // Prepare uses the connection and the gSS.CurrentDatabaseVersion global to build tables to accommodate the DB updates
                                            // If the table doesn't exist, create it and provide a full set of baseline data. After using this routine to create a baseline, review the view that's printed out
                                            // to make sure all the columns are handled properly and add any that aren't. (The cuts-and-pastes will often do the wrong thing with plurals, or may be missing some...)
                if (!CheckTableExists(entityName))
                {
                    CreateTable(majorVersion: 1, minorVersion: 0);
                }
                // The schema is read but not used afterwards.
                GetTableSchema(entityName);
            }
        }

        // If you have Update files that affect tables you have to change, this override will call the base procedure to run them
        override public void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn);

            FillRoutinesTable(true);                        // Whether or not changes are made to this table, be sure all the routines are in place...
        }

        // Helper routines
        void CreateTable(int majorVersion, int minorVersion)
        {
            string sqlToExecute = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[" + entityName + @"](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[Form] [nvarchar](200) NOT NULL default '',
					[Name] [nvarchar](200) NOT NULL,
					[G1Like] [nvarchar](1000) NOT NULL default '',
					[G1NotLike] [nvarchar](1000) NOT NULL default '',
					[G2Like] [nvarchar](1000) NOT NULL default '',
					[G2NotLike] [nvarchar](1000) NOT NULL default '',
					[G3Like] [nvarchar](1000) NOT NULL default '',
					[G3NotLike] [nvarchar](1000) NOT NULL default '',
					[Creator] [nvarchar](200) NOT NULL default '',
				 CONSTRAINT [PK_" + entityName + @"] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				";
            ExecuteNonQuery(sqlToExecute, "CreateTable");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
        /// <summary>
        /// Execute never calls this method. Its case 103 writes to SoundList, not to this table.
        /// </summary>
        void PopulateDataSet(int majV, int minV)
        {
            string sqlToExecute;

            switch (majV * 100 + minV)
            {
                case 103:
                    // Each insert is guarded by a check on idx, which assumes that SoundList
                    // identity values 1 to 4 line up with these rows.
                    sqlToExecute = "if (not exists(select * from SoundList where idx = 1))insert into SoundList (TriggerEvent, Sound, Volume) values ('Add Vehicle', 'Pop.wav', 40)";
                    ExecuteNonQuery(sqlToExecute, "PopulateDataSet");
                    sqlToExecute = "if (not exists(select * from SoundList where idx = 2))insert into SoundList (TriggerEvent, Sound, Volume) values ('Modify Vehicle Time', 'PopSubdued.Wav', 40)";
                    ExecuteNonQuery(sqlToExecute, "PopulateDataSet");
                    sqlToExecute = "if (not exists(select * from SoundList where idx = 3))insert into SoundList (TriggerEvent, Sound, Volume) values ('Helicopter and Run Timers', 'Beep.wav', 40)";
                    ExecuteNonQuery(sqlToExecute, "PopulateDataSet");
                    sqlToExecute = "if (not exists(select * from SoundList where idx = 4))insert into SoundList (TriggerEvent, Sound, Volume) values ('Scheduled Notification', 'Pager.wav', 25)";
                    ExecuteNonQuery(sqlToExecute, "PopulateDataSet");
                    break;
                default:
                    break;
            }
            SetVersionInfo(entityType, entityName, majV, minV);
        }
    }
}
