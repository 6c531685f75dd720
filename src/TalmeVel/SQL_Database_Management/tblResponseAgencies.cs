using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace TalmeVel.SQL_Database_Management
{
    /// <summary>
    /// Creates the ResponseAgencies table. No numbered steps and no seed rows exist yet, so only
    /// the 1.0 baseline is recorded.
    /// </summary>
    class tblResponseAgencies : SqlDbMgmt
    {
        string entityName = "ResponseAgencies";
        string entityType = "Table";
        public tblResponseAgencies() : base() { }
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
            // The sqlToExecute string stays empty until a case is added, and while it is empty no
            // version is recorded.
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
            string sqlToExecute = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[" + entityName + @"](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[agencyType] [int] NOT NULL,
					[agencyName] [nvarchar](50) NOT NULL,
					[agencyPhone] [nvarchar](50) NULL,
				 CONSTRAINT [PK_ResponseAgencies] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				";
            ExecuteNonQuery(sqlToExecute, "CreateTable");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
