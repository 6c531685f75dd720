/*
 * Maintains the HistActivity table on whichever database it is given, since neither Execute reads
 * isPrimary. The two-argument Execute creates the table at version 1.0 when it is missing. The
 * versioned Execute splits a change number into major and minor versions and dispatches it: 101 to
 * 113 go to ManageKeysAndIndices for the primary key and twelve indexes, 114 goes to AddColumns
 * for DispatchTime, and 115 goes to PopulateDataSet to fill that column. Each change is gated by
 * CheckForUpdate, and each handler ends with SetVersionInfo for its version. Change 115 relies on
 * the column that 114 adds.
 */
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace TalmeVel.SQL_Database_Management
{
    internal class tblHistActivity : SqlDbMgmt
    {
        string entityName = "HistActivity";
        string entityType = "Table";

        public tblHistActivity() : base()
        {
        }

        /// <summary>
        /// This runs for both primary and secondary databases, because isPrimary is not read.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);

            if (!CheckTableExists(entityName))
            {
                // The table created here already has PK_HistActivity but has no DispatchTime
                // column, so change 114 still has to add it.
                CreateTable(1, 0);
            }

            // get the definition of the table so we can check individual columns
            GetTableSchema(entityName);
        }

        /// <summary>
        /// Unlike the two-argument Execute, this one never creates the table, so HistActivity has
        /// to exist already when its schema is read below.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
                Prepare(conn, false);
                FillRoutinesTable(true);

            // get the definition of the table so we can check individual columns
            DataTable tbl = GetTableSchema(entityName);

            // This splits the change number back into versions, e.g. 115 gives majV 1 and minV 15;
            // numbers outside 101 to 115 match no case and do nothing.
            int majV = changeNumber / 100;
                int minV = changeNumber % 100;

                // Every case acts only when CheckForUpdate returns false for this table's type,
                // name and the derived version pair.
                switch (changeNumber)
                {
                    case 101:
                    case 102:
                    case 103:
                    case 104:
                    case 105:
                    case 106:
                    case 107:
                    case 108:
                    case 109:
                    case 110:
                    case 111:
                    case 112:
                    case 113:
                        // All thirteen key and index changes share one handler, which picks its
                        // statement from the same packed number.
                        if (!CheckForUpdate(entityType, entityName, majV, minV))
                        {
                            ManageKeysAndIndices(majV, minV);
                        }
                        break;
                    case 114:
                        if (!CheckForUpdate(entityType, entityName, majV, minV))
                        {
                            // tbl was read at the start of this call, so it reflects the table
                            // before any change in this call runs.
                            AddColumns(tbl, majV, minV);
                        }
                        break;
                    case 115:
                        if (!CheckForUpdate(entityType, entityName, majV, minV))
                        {
                            // This copies ActivityAlarmTime into DispatchTime, which works only
                            // after change 114 has added that column.
                            PopulateDataSet(majV, minV);
                        }
                        break;
            }
        }

        private void ManageKeysAndIndices(int majorVersion, int minorVersion)
        {
            string script = "";

            // This uses the same packing as the change number, e.g. 1 and 7 give 107.
            switch (majorVersion * 100 + minorVersion)
            {
                case 101:
                    // A table built by CreateTable already has PK_HistActivity, so for such a
                    // table this case builds no script and only the version is recorded.
                    if (!TestKeyOrIndexExists(entityName, "PK_" + entityName))
                    {
                        script = "ALTER TABLE " + entityName + " ADD CONSTRAINT PK_" +
                            entityName + " PRIMARY KEY CLUSTERED (idx)";
                    }
                    break;
                case 102:
                    //create new indexes
                    if (!TestKeyOrIndexExists(entityName, "IX_" + entityName + "_1"))
                    {
                        // Index names run from IX_HistActivity_1 to _12 in step with changes 102
                        // to 113. Each index is created only if TestKeyOrIndexExists does not find
                        // that name, so an existing index with the same name but other columns is
                        // left as it is.
                        script = "CREATE NONCLUSTERED INDEX " + "IX_" + entityName + "_1" +
                          " ON HistActivity(ActivityAlarmTime DESC)";
                    }
                    break;
                case 103:
                    if (!TestKeyOrIndexExists(entityName, "IX_" + entityName + "_2"))
                    {
                        // INCLUDE stores the listed columns in the index leaf level, so queries
                        // that filter on MasterCatalog and ActivityAlarmTime can read those
                        // columns without going back to the clustered index.
                        script = "CREATE NONCLUSTERED INDEX " + "IX_" + entityName + "_2" +
                          " ON " + entityName + " (MasterCatalog, ActivityAlarmTime) INCLUDE(idx, ActivityType, ActivityReason, ActivityAddress, RunNumber, MasterIdx, LocationName)";
                    }
                    break;
                case 104:
                    // The key columns are ordered MasterCatalog, MasterIdx, ActivityAlarmTime, so
                    // this index lets a query seek when it filters on MasterCatalog first; the
                    // order of key columns in these scripts decides which filters can use them.
                    if (!TestKeyOrIndexExists(entityName, "IX_" + entityName + "_3"))
                    {
                        script = "CREATE NONCLUSTERED INDEX " + "IX_" + entityName + "_3" +
                          " ON " + entityName + " (MasterCatalog, MasterIdx, ActivityAlarmTime) INCLUDE(idx, ActivityType, ActivityAddress, RunNumber, IncidentClosed, LocationName)";
                    }
                    break;
                case 105:
                    if (!TestKeyOrIndexExists(entityName, "IX_" + entityName + "_4"))
                    {
                        script = "CREATE NONCLUSTERED INDEX " + "IX_" + entityName + "_4" +
                          " ON " + entityName + " (MasterCatalog, MasterIdx, ActivityAlarmTime)";
                    }
                    break;
                case 106:
                    if (!TestKeyOrIndexExists(entityName, "IX_" + entityName + "_5"))
                    {
                        // This index and the later ones lead with MasterIdx, so lookups by
                        // MasterIdx alone can seek instead of scanning.
                        script = "CREATE NONCLUSTERED INDEX " + "IX_" + entityName + "_5" +
                          " ON " + entityName + " (MasterIdx)";
                    }
                    break;
                case 107:
                    if (!TestKeyOrIndexExists(entityName, "IX_" + entityName + "_6"))
                    {
                        script = "CREATE NONCLUSTERED INDEX " + "IX_" + entityName + "_6" +
                          " ON " + entityName + " (MasterIdx) INCLUDE (idx, RunNumber, MasterCatalog)";
                    }
                    break;
                case 108:
                    if (!TestKeyOrIndexExists(entityName, "IX_" + entityName + "_7"))
                    {
                        // This script names agencyRunNumber, so it depends on that column, which
                        // CreateTable defines.
                        script = "CREATE NONCLUSTERED INDEX " + "IX_" + entityName + "_7" +
                          " ON " + entityName + " (MasterIdx, MasterCatalog) INCLUDE (idx, RunNumber, agencyRunNumber)";
                    }
                    break;
                case 109:
                    if (!TestKeyOrIndexExists(entityName, "IX_" + entityName + "_8"))
                    {
                        script = "CREATE NONCLUSTERED INDEX " + "IX_" + entityName + "_8" +
                          " ON " + entityName + " (MasterIdx) INCLUDE (MasterCatalog)";
                    }
                    break;
                // Cases 110 to 112 lead with ActivityType, for filters on activity type combined
                // with alarm time or master fields.
                case 110:
                    if (!TestKeyOrIndexExists(entityName, "IX_" + entityName + "_9"))
                    {
                        script = "CREATE NONCLUSTERED INDEX " + "IX_" + entityName + "_9" +
                          " ON " + entityName + " (ActivityType, ActivityAlarmTime) INCLUDE (idx, ActivityAddress, RunNumber, MasterCatalog, MasterIdx)";
                    }
                    break;
                case 111:
                    if (!TestKeyOrIndexExists(entityName, "IX_" + entityName + "_10"))
                    {
                        script = "CREATE NONCLUSTERED INDEX " + "IX_" + entityName + "_10" +
                          " ON " + entityName + " (ActivityType, ActivityAlarmTime) INCLUDE (idx, ActivityAddress, RunNumber, MasterCatalog, MasterIdx, LocationName)";
                    }
                    break;
                case 112:
                    if (!TestKeyOrIndexExists(entityName, "IX_" + entityName + "_11"))
                    {
                        script = "CREATE NONCLUSTERED INDEX " + "IX_" + entityName + "_11" +
                          " ON " + entityName + " (ActivityType, MasterCatalog, MasterIdx, ActivityAlarmTime) INCLUDE (idx, ActivityAddress, RunNumber, IncidentClosed, LocationName)";
                    }
                    break;
                case 113:
                    if (!TestKeyOrIndexExists(entityName, "IX_" + entityName + "_12"))
                    {
                        script = "CREATE NONCLUSTERED INDEX " + "IX_" + entityName + "_12" +
                          " ON " + entityName + " (MasterIdx, MasterCatalog)";
                    }
                    break;
            }

            // The script stays empty when the index already exists or when the number matches no
            // case; SetVersionInfo below still runs, so the version is recorded either way.
            if (!string.IsNullOrEmpty(script))
            {
                ExecuteNonQuery(script, "ManageKeysAndIndices");
            }

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

        private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
        {
            string script = "";

            int changeNumber = (majorVersion * 100) + minorVersion;
            // Only 114 is handled; any other number leaves the script empty and just records the
            // version.
            switch (changeNumber)
            {
                case 114:
                    // DispatchTime is nullable with no default, so existing rows hold NULL until
                    // change 115 fills them.
                    if (!TestColumnExists(tableSchema, "DispatchTime"))
                    {
                        script = "ALTER TABLE [dbo].[" + entityName + "] ADD DispatchTime " +
                            "[datetime] NULL";
                    }

                    break;
            }

            if (!string.IsNullOrEmpty(script))
            {
                ExecuteNonQuery(script, "AddColumns");
            }

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

        private void PopulateDataSet(int majV, int minV)
        {
            string script = "";

            int changeNumber = (majV * 100) + minV;

            // Only 115 has SQL; any other number records the version without touching data.
            switch (changeNumber)
            {
                case 115:
                    // default previous to ActiveTime
                    script = "Update HistActivity set DispatchTime = ActivityAlarmTime";
                    // The update has no WHERE clause, so every row's DispatchTime is overwritten
                    // with its alarm time, including rows where it was already set, and rows with
                    // a NULL alarm time end up with a NULL DispatchTime.
                    ExecuteNonQuery(script, "PopulateDataSet");
                    break;
            }
            // MUST call SetVersionInfo for this version!!!!!!!!!!!!!!!!!
            SetVersionInfo(entityType, entityName, majV, minV);
        }

        /// <summary>
        /// Builds one CREATE statement from the column list and the clustered primary key clause,
        /// runs it, then records version 1.0.
        /// </summary>
        private void CreateTable(int majorVersion, int minorVersion)
        {
            StringBuilder sb = new StringBuilder();

            // entityType is spliced into the DDL to give CREATE Table, which SQL Server accepts
            // because keywords are not case-sensitive, so changing that field changes this
            // statement. idx has no IDENTITY, so every insert has to supply its value.
            sb.Append("\r\n\t\t\t\tSET ANSI_NULLS ON\r\n\t\t\t\tSET QUOTED_IDENTIFIER ON\r\n\t\t\t\tCREATE " + entityType + " [dbo].[" + entityName + "](\r\n" +
                "\t[idx] [int] NOT NULL,\r\n" +
                "\t[ActivityType] [int] NULL,\r\n" +
                "\t[DispatchStation1] [bit] NULL,\r\n" +
                "\t[DispatchStation2] [bit] NULL,\r\n" +
                "\t[DispatchStation3] [bit] NULL,\r\n" +
                "\t[ActivityAlarmTime] [datetime] NULL,\r\n" +
                "\t[ActivityReason] [nvarchar](200) NULL,\r\n" +
                "\t[ActivityAddress] [nvarchar](200) NULL,\r\n" +
                "\t[ActivityCity] [nvarchar](50) NULL,\r\n" +
                "\t[ActivityState] [nvarchar](2) NULL,\r\n" +
                "\t[ActivityZip] [int] NULL,\r\n" +
                "\t[Census] [nchar](10) NULL,\r\n" +
                "\t[OccupantNameLast] [nvarchar](50) NULL,\r\n" +
                "\t[OccupantNameFirst] [nvarchar](50) NULL,\r\n" +
                "\t[OccupantPhone] [nvarchar](15) NULL,\r\n" +
                "\t[OwnerName] [nvarchar](50) NULL,\r\n" +
                "\t[OwnerAddress] [nvarchar](200) NULL,\r\n" +
                "\t[OwnerCity] [nvarchar](50) NULL,\r\n" +
                "\t[OwnerState] [nvarchar](2) NULL,\r\n" +
                "\t[OwnerZip] [int] NULL,\r\n" +
                "\t[PropertyLossValue] [money] NULL,\r\n" +
                "\t[PropertyContentValue] [money] NULL,\r\n" +
                "\t[BldgSize_StoriesAtAboveGrade] [int] NULL,\r\n" +
                "\t[BldgSize_StoriesBelowGrade] [int] NULL,\r\n" +
                "\t[FireOrigin_Spread] [nvarchar](max) NULL,\r\n" +
                "\t[BldgSize_MainFloorSize] [int] NULL,\r\n" +
                "\t[ReportCompletedBy] [nvarchar](50) NULL,\r\n" +
                "\t[CommandingOfficer] [nvarchar](50) NULL,\r\n" +
                "\t[Chief] [nvarchar](50) NULL,\r\n" +
                "\t[ReportLocked] [bit] NOT NULL DEFAULT ((0)),\r\n" +
                "\t[call911] [bit] NULL,\r\n" +
                "\t[station1] [bit] NULL,\r\n" +
                "\t[station2] [bit] NULL,\r\n" +
                "\t[station3] [bit] NULL,\r\n" +
                "\t[radioOperator] [nvarchar](50) NULL,\r\n" +
                "\t[recvdBy] [nvarchar](50) NULL,\r\n" +
                "\t[mutualAidTo] [nvarchar](200) NULL,\r\n" +
                "\t[mutualAidRecvd1] [nvarchar](200) NULL,\r\n" +
                "\t[mutualAidRecvd2] [nvarchar](200) NULL,\r\n" +
                "\t[mutualAidRecvd3] [nvarchar](200) NULL,\r\n" +
                "\t[mutualAidRecvd4] [nvarchar](200) NULL,\r\n" +
                "\t[mutualAidRecvd5] [nvarchar](200) NULL,\r\n" +
                "\t[mutualAidRecvd6] [nvarchar](200) NULL,\r\n" +
                "\t[mabasBox] [nvarchar](50) NULL,\r\n" +
                "\t[mabasAlarmNo] [nvarchar](50) NULL,\r\n" +
                "\t[fire10_74] [datetime] NULL,\r\n" +
                "\t[chaplain] [nvarchar](50) NULL,\r\n" +
                "\t[chaplain108] [datetime] NULL,\r\n" +
                "\t[chaplain1023] [datetime] NULL,\r\n" +
                "\t[elecName] [nvarchar](50) NULL,\r\n" +
                "\t[elec108] [datetime] NULL,\r\n" +
                "\t[elec1023] [datetime] NULL,\r\n" +
                "\t[gasName] [nvarchar](50) NULL,\r\n" +
                "\t[gas108] [datetime] NULL,\r\n" +
                "\t[gas1023] [datetime] NULL,\r\n" +
                "\t[waterName] [nvarchar](50) NULL,\r\n" +
                "\t[water108] [datetime] NULL,\r\n" +
                "\t[water1023] [datetime] NULL,\r\n" +
                "\t[otherName] [nvarchar](50) NULL,\r\n" +
                "\t[other108] [datetime] NULL,\r\n" +
                "\t[other1023] [datetime] NULL,\r\n" +
                "\t[policeName] [nvarchar](50) NULL,\r\n" +
                "\t[police108] [datetime] NULL,\r\n" +
                "\t[police1023] [datetime] NULL,\r\n" +
                "\t[county108] [datetime] NULL,\r\n" +
                "\t[county1023] [datetime] NULL,\r\n" +
                "\t[state108] [datetime] NULL,\r\n" +
                "\t[state1023] [datetime] NULL,\r\n" +
                "\t[helo1Name] [nvarchar](50) NULL,\r\n" +
                "\t[helo1108] [datetime] NULL,\r\n" +
                "\t[helo11023] [datetime] NULL,\r\n" +
                "\t[helo11019] [datetime] NULL,\r\n" +
                "\t[helo11096] [datetime] NULL,\r\n" +
                "\t[helo2Name] [nvarchar](50) NULL,\r\n" +
                "\t[helo2108] [datetime] NULL,\r\n" +
                "\t[helo21023] [datetime] NULL,\r\n" +
                "\t[helo21019] [datetime] NULL,\r\n" +
                "\t[helo21096] [datetime] NULL,\r\n" +
                "\t[KnoxBoxLoc] [nvarchar](200) NULL,\r\n" +
                "\t[CallbackNum] [nvarchar](200) NULL,\r\n" +
                "\t[KeyHolder] [nvarchar](200) NULL,\r\n" +
                "\t[countyName] [nvarchar](200) NULL,\r\n" +
                "\t[stateName] [nvarchar](200) NULL,\r\n" +
                "\t[newsPaperDesc] [nvarchar](50) NULL,\r\n" +
                "\t[RunNumber] [nvarchar](50) NOT NULL DEFAULT (N'Unassigned'),\r\n" +
                "\t[notificationMethod] [nvarchar](50) NOT NULL DEFAULT (N''),\r\n" +
                "\t[PatientName] [nvarchar](200) NOT NULL DEFAULT (''),\r\n" +
                "\t[MasterCatalog] [nvarchar](255) NULL,\r\n" +
                "\t[MasterIdx] [int] NULL,\r\n" +
                "\t[ePatientName] [varbinary](2048) NULL,\r\n" +
                "\t[agencyRunNumber] [nvarchar](30) NOT NULL DEFAULT (''),\r\n" +
                "\t[eLoc] [nvarchar](255) NOT NULL DEFAULT (''),\r\n" +
                "\t[eAddress] [nvarchar](255) NOT NULL DEFAULT (''),\r\n" +
                "\t[eCity] [nvarchar](50) NOT NULL DEFAULT (''),\r\n" +
                "\t[eState] [nvarchar](2) NOT NULL DEFAULT (''),\r\n" +
                "\t[eZip] [nvarchar](10) NOT NULL DEFAULT (''),\r\n" +
                "\t[ePhone] [nvarchar](30) NOT NULL DEFAULT (''),\r\n" +
                "\t[PageMethod] [int] NOT NULL DEFAULT ((0)),\r\n" +
                "\t[IncidentClosed] [bit] NOT NULL DEFAULT ((0)),\r\n" +
                "\t[Disposition] [nvarchar](255) NOT NULL DEFAULT (''),\r\n" +
                "\t[LocationName] [nvarchar](255) NOT NULL DEFAULT (''),\r\n" +
                "\t[DispatchLocation] [int] NOT NULL DEFAULT ((1)),\r\n");

            // This clause is appended after the column list, and the last column line ends with a
            // comma so that this constraint can follow it.
            sb.Append(" CONSTRAINT [PK_" + entityName + "] PRIMARY KEY CLUSTERED \r\n(\r\n" +
                "\t[idx] ASC\r\n)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]\r\n) ON [PRIMARY]\r\n\t\t\t\t");

            // Creation records only 1.0; the key check, the indexes, DispatchTime and its backfill
            // come later through the versioned Execute with changes 101 to 115.
            ExecuteNonQuery(sb.ToString(), "CreateTable");

            // MUST call SetVersionInfo for this version!!!!!!!!!!!!!!!!!
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
