/*
 * Creates and upgrades the SiteParameters table, a name/value store of site settings, by running
 * numbered schema and data steps against SQL Server through helpers inherited from SqlDbMgmt. Each
 * step has a major and minor version, which AddColumns and PopulateDataSet fold into a change
 * number (major*100+minor, so 1.41 becomes 141) and switch on; after a step's SQL runs,
 * SetVersionInfo records its version. The first Execute overload prepares the connection, creates
 * the table at 1.0 if absent, and walks steps 1.1 to 1.41 in ascending order, running each one
 * only when CheckForUpdate returns false for it. The second overload runs one later step picked by
 * a change number from 142 up. Inserts are wrapped in an IF NOT EXISTS test on ParmName, so
 * repeating a step does not add a second row for a name the test already matches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using WELRITRO.BL.Data;

namespace TalmeVel.SQL_Database_Management
{
    /// <summary>
    /// Manager for the SiteParameters table. No method below takes a connection of its own; each
    /// runs its statements only after one of the Execute overloads has passed the caller's
    /// connection to Prepare.
    /// </summary>
    internal class tblSiteParameters : SqlDbMgmt
    {
        /// <summary>
        /// entityType and entityName are the pair every step hands to SetVersionInfo, so versions
        /// for this table are recorded under "Table" and "SiteParameters". The gates in Execute
        /// pass the literal "Table" next to entityName, so changing entityType alone would change
        /// where steps record versions without changing where the gates look.
        /// </summary>
        private string entityName = "SiteParameters", entityType = "Table";

        public tblSiteParameters() : base() {}

		/// <summary>
		/// Full upgrade path up to version 1.41. The order of calls is a rule, not a style:
		/// CreateTable must come before any step, step 1.2 must add the AllowForDisplay and
		/// ReadOnlyParameter columns before step 1.3 inserts into them, and step 1.25 resets the
		/// flags of every row that exists by then, so later steps set their own flags.
		/// </summary>
		public override void Execute(SqlConnection conn,
			bool isPrimary)
		{
			// Prepare gets the connection, with false as its second argument, before anything
			// else; CheckTableExists and every later call here take no connection argument, so
			// none of them can run before this line.
			this.Prepare(conn, false);

            //Check to see that the table exists and create it if it doesn't
            if (!this.CheckTableExists("SiteParameters"))
            {
                // A table created here is stamped as version 1.0 by CreateTable; the gates below
                // then carry it through 1.1 and on in the same call, so a new database goes
                // through the same sequence of steps as one that already had the table.
                this.CreateTable(1, 0);
            }
            // The schema is read once, after the table is certain to exist and before step 1.2.
            // AddColumns tests this snapshot, not a fresh read, when it checks for the
            // AllowForDisplay column, so the read must stay above the 1.2 gate.
            System.Data.DataTable tableSchema = this.GetTableSchema("SiteParameters");

            // Each gate runs step 1.n only when CheckForUpdate returns false for that same
            // version. Step 1.1 is the first seeding of rows and writes only the two text columns,
            // because at this point the table has just the three columns CreateTable made.
            if (!CheckForUpdate("Table", entityName, 1, 1))
                PopulateDataSet(1, 1);
            //version 1.2 Add two columns
			if (!CheckForUpdate("Table", entityName, 1, 2))
				AddColumns(tableSchema, 1, 2);
            // From 1.3 on, the inserts name AllowForDisplay and ReadOnlyParameter explicitly, so
            // this gate has to stay after the 1.2 gate that adds those columns; moved above it,
            // those inserts would fail against a table that still has only idx, ParmName and
            // ParmValue.
            if (!CheckForUpdate("Table", entityName, 1, 3))
                PopulateDataSet(1, 3);
			if (!CheckForUpdate("Table", entityName, 1, 4))
				PopulateDataSet(1, 4);
			if (!CheckForUpdate("Table", entityName, 1, 5))
				PopulateDataSet(1, 5);
			if (!CheckForUpdate("Table", entityName, 1, 6))
				PopulateDataSet(1, 6);
			if (!CheckForUpdate("Table", entityName, 1, 7))
				PopulateDataSet(1, 7);
			if (!CheckForUpdate("Table", entityName, 1, 8))
				PopulateDataSet(1, 8);
			if (!CheckForUpdate("Table", entityName, 1, 9))
				PopulateDataSet(1, 9);
			if (!CheckForUpdate("Table", entityName, 1, 10))
				PopulateDataSet(1, 10);
            // Step 1.11 is a set of UPDATEs that undo part of the flagging done in 1.2 for the
            // email rows; it relies on the flag columns from 1.2 and on the rows seeded in 1.1,
            // both of which the earlier gates provide.
            if (!CheckForUpdate("Table", entityName, 1, 11))
                PopulateDataSet(1, 11);
            if (!CheckForUpdate("Table", entityName, 1, 12))
                PopulateDataSet(1, 12);
            // Steps 1.13 and 1.14 insert rows marked read-only, and step 1.25 later clears that
            // flag table-wide; the ascending order of these gates is what decides which flags a
            // database ends up with.
            if (!CheckForUpdate("Table", entityName, 1, 13))
                PopulateDataSet(1, 13);
            if (!CheckForUpdate("Table", entityName, 1, 14))
                PopulateDataSet(1, 14);
            if (!CheckForUpdate("Table", entityName, 1, 15))
                PopulateDataSet(1, 15);
            if (!CheckForUpdate("Table", entityName, 1, 16))
                PopulateDataSet(1, 16);
            if (!CheckForUpdate("Table", entityName, 1, 17))
                PopulateDataSet(1, 17);
            if (!CheckForUpdate("Table", entityName, 1, 18))
                PopulateDataSet(1, 18);
            if (!CheckForUpdate("Table", entityName, 1, 19))
                PopulateDataSet(1, 19);
            if (!CheckForUpdate("Table", entityName, 1, 20))
                PopulateDataSet(1, 20);
            if (!CheckForUpdate("Table", entityName, 1, 21))
                PopulateDataSet(1, 21);
            if (!CheckForUpdate("Table", entityName, 1, 22))
                PopulateDataSet(1, 22);
            if (!CheckForUpdate("Table", entityName, 1, 23))
                PopulateDataSet(1, 23);
            if (!CheckForUpdate("Table", entityName, 1, 24))
                PopulateDataSet(1, 24);
            // Step 1.25 sets every row present at that moment to displayed and editable,
            // overriding what 1.2, 1.11, 1.13 and 1.14 set; rows added by steps after it supply
            // both flags in their own INSERT.
            if (!CheckForUpdate("Table", entityName, 1, 25))
                PopulateDataSet(1, 25);
            //26 and 27 are not used
            if (!CheckForUpdate("Table", entityName, 1, 28))
                PopulateDataSet(1, 28);
            // The gates jump from 1.25 to 1.28. PopulateDataSet has no case for 126 or 127, so
            // calling it with either would run no SQL but would still record that version through
            // SetVersionInfo.
            if (!CheckForUpdate("Table", entityName, 1, 29))
                PopulateDataSet(1, 29);
            if (!CheckForUpdate("Table", entityName, 1, 30))
                PopulateDataSet(1, 30);
            if (!CheckForUpdate("Table", entityName, 1, 31))
                PopulateDataSet(1, 31);

            if (!CheckForUpdate("Table", entityName, 1, 32))
                PopulateDataSet(1, 32);
            if (!CheckForUpdate("Table", entityName, 1, 33))
                PopulateDataSet(1, 33);
            if (!CheckForUpdate("Table", entityName, 1, 34))
                PopulateDataSet(1, 34);
            if (!CheckForUpdate("Table", entityName, 1, 35))
                PopulateDataSet(1, 35);
            if (!CheckForUpdate("Table", entityName, 1, 36))
                PopulateDataSet(1, 36);
            if (!CheckForUpdate("Table", entityName, 1, 37))
                PopulateDataSet(1, 37);
            if (!CheckForUpdate("Table", entityName, 1, 38))
                PopulateDataSet(1, 38);
            if (!CheckForUpdate("Table", entityName, 1, 39))
                PopulateDataSet(1, 39);
            if (!CheckForUpdate("Table", entityName, 1, 40))
                PopulateDataSet(1, 40);
            // 1.41 is the last step this overload runs. Steps from 1.42 on are reached only
            // through the overload that takes a change number, so a new step needs a case there as
            // well as a case in PopulateDataSet.
            if (!CheckForUpdate("Table", entityName, 1, 41))
                PopulateDataSet(1, 41);
        }


        /// <summary>
        /// Runs one step, picked by changeNumber in the combined major*100+minor form; for example
        /// 150 selects version 1.50. This overload does not check for or create the table and does
        /// not read its schema, so the table must already exist with the flag columns, as the first
        /// overload leaves it. Numbers with no case, such as 141, 159, 161 or 167, fall through the
        /// switch and run nothing after the two preparation calls.
        /// </summary>
        public override void Execute(SqlConnection conn,
			bool isPrimary,
			int changeNumber)
		{
			// As in the full path, Prepare receives the connection before any check or statement,
			// since the calls that follow take no connection argument.
			this.Prepare(conn, false);
			// FillRoutinesTable(true) runs on every call, before the switch and even for a number
			// that matches no case; the first overload never calls it.
			this.FillRoutinesTable(true);

            switch (changeNumber)
            {
                // Cases 142 to 158 pass the minor version as a literal. That literal must equal
                // the case label minus 100, because the gate checks it and PopulateDataSet records
                // it; changeNumber itself is not used inside these cases.
                case 142:
                    // The gate lets the step run only when CheckForUpdate returns false for 1.42,
                    // so calling this overload twice with 142 runs the step's inserts at most once
                    // through this path.
                    if (!this.CheckForUpdate("Table", entityName, 1, 42))
                        this.PopulateDataSet(1, 42);
                    break;
                case 143:
                    if (!this.CheckForUpdate("Table", entityName, 1, 43))
                        this.PopulateDataSet(1, 43);
                    break;
                case 144:
                    if (!this.CheckForUpdate("Table", entityName, 1, 44))
                        this.PopulateDataSet(1, 44);
                    break;
                case 145:
                    if (!this.CheckForUpdate("Table", entityName, 1, 45))
                        this.PopulateDataSet(1, 45);
                    break;
                case 146:
                    if (!this.CheckForUpdate("Table", entityName, 1, 46))
                        this.PopulateDataSet(1, 46);
                    break;
                case 147:
                    if (!this.CheckForUpdate("Table", entityName, 1, 47))
                        this.PopulateDataSet(1, 47);
                    break;
                case 148:
                    if (!this.CheckForUpdate("Table", entityName, 1, 48))
                        this.PopulateDataSet(1, 48);
                    break;
                case 149:
                    if (!this.CheckForUpdate("Table", entityName, 1, 49))
                        this.PopulateDataSet(1, 49);
                    break;
                case 150:
                    if (!this.CheckForUpdate("Table", entityName, 1, 50))
                        this.PopulateDataSet(1, 50);
                    break;
                case 151:
                    if (!this.CheckForUpdate("Table", entityName, 1, 51))
                        this.PopulateDataSet(1, 51);
                    break;
                case 152:
                    if (!this.CheckForUpdate("Table", entityName, 1, 52))
                        this.PopulateDataSet(1, 52);
                    break;
                case 153:
                    if (!this.CheckForUpdate("Table", entityName, 1, 53))
                        this.PopulateDataSet(1, 53);
                    break;
                case 154:
                    if (!this.CheckForUpdate("Table", entityName, 1, 54))
                        this.PopulateDataSet(1, 54);
                    break;
                case 155:
                    if (!this.CheckForUpdate("Table", entityName, 1, 55))
                        this.PopulateDataSet(1, 55);
                    break;
                case 156:
                    if (!this.CheckForUpdate("Table", entityName, 1, 56))
                        this.PopulateDataSet(1, 56);
                    break;
                case 157:
                    if (!this.CheckForUpdate("Table", entityName, 1, 57))
                        this.PopulateDataSet(1, 57);
                    break;
                case 158:
                    if (!this.CheckForUpdate("Table", entityName, 1, 58))
                        this.PopulateDataSet(1, 58);
                    break;

                //159 is skipped since it is all routines
                case 160:
                        // From 160 on, the version is derived from changeNumber instead of being
                        // written out: with integer arithmetic 160 / 100 is 1 and 160 % 100 is 60,
                        // giving version 1.60, which PopulateDataSet folds back to 160 for its own
                        // switch.
                        if (!CheckForUpdate("Table", entityName, changeNumber / 100, changeNumber % 100))
                            this.PopulateDataSet(changeNumber / 100, changeNumber % 100);
                    
                    break;
                //161 is skipped since it is all routines
                case 162:
                        // Same derived form as case 160: 162 yields major 1 and minor 62, so the
                        // gate checks 1.62 and the step records 1.62.
                        if (!CheckForUpdate("Table", entityName, changeNumber / 100, changeNumber % 100))
                            this.PopulateDataSet(changeNumber / 100, changeNumber % 100);
                    
                    break;
                case 163:
                        // 163 yields version 1.63 by the same division and remainder, and
                        // PopulateDataSet's case 163 is the one that runs.
                        if (!CheckForUpdate("Table", entityName, changeNumber / 100, changeNumber % 100))
                            this.PopulateDataSet(changeNumber / 100, changeNumber % 100);
                    
                    break;
                case 164:
                case 165:
                        // 164 and 165 share this body, but each derives its own version: 164
                        // checks and records 1.64, 165 checks and records 1.65. PopulateDataSet
                        // also groups both labels, so either number inserts the same four Snpp
                        // rows.
                        if (!CheckForUpdate("Table", entityName, changeNumber / 100, changeNumber % 100))
                            this.PopulateDataSet(changeNumber / 100, changeNumber % 100);
                    
                    break;
                case 166:
                        // 166 is the last case; any higher number leaves the switch without
                        // running a step or recording a version.
                        if (!CheckForUpdate("Table", entityName, changeNumber / 100, changeNumber % 100))
                            this.PopulateDataSet(changeNumber / 100, changeNumber % 100);
                    
                    break;
            }
		}

        /// <summary>
        /// Schema steps keyed by change number; only 102 (version 1.2) is handled. For it, two bit
        /// columns are added and then specific rows are flagged by name. tableSchema is the
        /// snapshot Execute took before any column was added, so it reflects the table as it was
        /// before this step.
        /// </summary>
        void AddColumns(System.Data.DataTable tableSchema,
            int majorVersion,
            int minorVersion)
        {
            // An empty sql is the signal checked at the end: it stays empty when the branch below
            // does not run, for example when AllowForDisplay already appears in the schema, and
            // then nothing further executes and no version is recorded in this method.
            string sql = "";
            // Example: majorVersion 1 and minorVersion 2 give 1*100+2 = 102, the only value the
            // branch below accepts; any other pair leaves sql empty.
            int changeNumber = majorVersion * 100 + minorVersion;

            // Only AllowForDisplay is tested. ReadOnlyParameter is not checked on its own; both
            // columns are added together in this branch, so their presence is treated as one
            // condition.
            if ((changeNumber == 102) && (!TestColumnExists(tableSchema, "AllowForDisplay")))
            {
                // Adding a NOT NULL column with a DEFAULT makes SQL Server fill the existing rows
                // with that default, so every row already present gets AllowForDisplay 1 and the
                // ALTER succeeds on a table that has rows.
                sql = "ALTER TABLE [dbo].[SiteParameters] ADD AllowForDisplay [bit] NOT NULL default 1";
                this.ExecuteNonQuery(sql, "AddColumns");
                // Existing rows get ReadOnlyParameter 0 from the default; only the names listed
                // below are then switched to 1, so every other parameter stays editable.
                sql = "ALTER TABLE [dbo].[SiteParameters] ADD ReadOnlyParameter [bit] NOT NULL default 0";
                this.ExecuteNonQuery(sql, "AddColumns");

                // LIKE with no wildcard characters in the pattern compares against the whole
                // value, so each of these statements targets the one ParmName given. A name that
                // is not in the table simply updates no rows and raises no error.
                sql = "UPDATE SiteParameters set ReadOnlyParameter = 1 where ParmName like 'EmailSender'";
                this.ExecuteNonQuery(sql, "AddColumns");
                sql = "UPDATE SiteParameters set ReadOnlyParameter = 1 where ParmName like 'EmailUsername'";
                this.ExecuteNonQuery(sql, "AddColumns");
                sql = "UPDATE SiteParameters set ReadOnlyParameter = 1 where ParmName like 'EmailPassword'";
                this.ExecuteNonQuery(sql, "AddColumns");
                sql = "UPDATE SiteParameters set ReadOnlyParameter = 1 where ParmName like 'EmailHost'";
                this.ExecuteNonQuery(sql, "AddColumns");
                sql = "UPDATE SiteParameters set ReadOnlyParameter = 1 where ParmName like 'EmailPort'";
                this.ExecuteNonQuery(sql, "AddColumns");
                // HighestRunNumberThisYear, StationCountLimit, RunNumberYear,
                // CollectAmbulanceMiles and CalculateRunNumber are made read-only along with the
                // email rows; all of them were seeded by step 1.1, which runs just before this
                // step in the full path.
                sql = "UPDATE SiteParameters set ReadOnlyParameter = 1 where ParmName like 'HighestRunNumberThisYear'";
                this.ExecuteNonQuery(sql, "AddColumns");
                sql = "UPDATE SiteParameters set ReadOnlyParameter = 1 where ParmName like 'StationCountLimit'";
                this.ExecuteNonQuery(sql, "AddColumns");
                sql = "UPDATE SiteParameters set ReadOnlyParameter = 1 where ParmName like 'RunNumberYear'";
                this.ExecuteNonQuery(sql, "AddColumns");
                sql = "UPDATE SiteParameters set ReadOnlyParameter = 1 where ParmName like 'CollectAmbulanceMiles'";
                this.ExecuteNonQuery(sql, "AddColumns");
                sql = "UPDATE SiteParameters set ReadOnlyParameter = 1 where ParmName like 'CalculateRunNumber'";
                this.ExecuteNonQuery(sql, "AddColumns");

                // These four rows end up both hidden and read-only. Step 1.11 later shows
                // EmailPassword, EmailHost and EmailPort again, and step 1.25 shows every row, so
                // StationCountLimit stays hidden only until 1.25.
                sql = "UPDATE SiteParameters set AllowForDisplay = 0 where ParmName like 'EmailPassword'";
                this.ExecuteNonQuery(sql, "AddColumns");
                sql = "UPDATE SiteParameters set AllowForDisplay = 0 where ParmName like 'EmailHost'";
                this.ExecuteNonQuery(sql, "AddColumns");
                sql = "UPDATE SiteParameters set AllowForDisplay = 0 where ParmName like 'EmailPort'";
                this.ExecuteNonQuery(sql, "AddColumns");
                sql = "UPDATE SiteParameters set AllowForDisplay = 0 where ParmName like 'StationCountLimit'";
                this.ExecuteNonQuery(sql, "AddColumns");
            }

            // When the branch ran, sql still holds its last statement, so that update runs once
            // more, setting the StationCountLimit flag to the same value again, and version 1.2 is
            // then recorded. When the branch did not run, this block is skipped.
            if (!string.IsNullOrEmpty(sql))
            {
                this.ExecuteNonQuery(sql, "AddColumns");
                this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
            }
        }


        /// <summary>
        /// Creates the three-column table and records the version it is given; Execute passes 1.0.
        /// The table has no primary key and no unique constraint on ParmName, so keeping one row
        /// per name depends on the IF NOT EXISTS tests in PopulateDataSet.
        /// </summary>
        void CreateTable(int majorVersion,
            int minorVersion)
        {
            // SET ANSI_NULLS and SET QUOTED_IDENTIFIER are sent in the same batch as CREATE TABLE,
            // so the table is created under those session settings. idx is IDENTITY(1,1), so
            // inserts never supply it; ParmName holds up to 50 characters and ParmValue up to 200,
            // limits every new parameter name and value must fit.
            string sql = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[SiteParameters](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[ParmName] [nvarchar](50) NOT NULL,
					[ParmValue] [nvarchar](200) NOT NULL
				) ON [PRIMARY]
				";

            this.ExecuteNonQuery(sql, "CreateTable");
            // The version is recorded only after the CREATE statement has been issued; if
            // ExecuteNonQuery throws, the exception leaves this method before this line and 1.0 is
            // not recorded.
            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

        /// <summary>
        /// Data steps keyed by change number majV*100+minV. Most cases issue one statement per
        /// parameter of the form IF NOT EXISTS (SELECT ... WHERE ParmName LIKE name) INSERT ..., so
        /// a step that runs again adds nothing for a name already present and leaves existing
        /// values untouched. Whatever the number, including ones with no case such as 126, the
        /// method ends by recording majV.minV.
        /// </summary>
        void PopulateDataSet(int majV, int minV)
        {
            string sql = "";
            // Example: (1, 41) gives 141 and (1, 60) gives 160. A minor version of 100 or more
            // would land in the next major number's range, e.g. (1, 100) gives 200, so minor
            // versions are kept below 100 for this fold to stay one-to-one.
            int changeNumber = majV * 100 + minV;

            switch (changeNumber)
            {

                // Step 1.1 inserts only ParmName and ParmValue, because AllowForDisplay and
                // ReadOnlyParameter do not exist until step 1.2; the flags for these rows come
                // from the defaults and updates in that step. The \r\n and tabs between the IF
                // test and the INSERT are plain whitespace to SQL Server, and the IF governs only
                // the single INSERT after it.
                case 101: //2012-02-29a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'MainPageDistrictTitle'))" + 
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('MainPageDistrictTitle', 'WELRITRO Software Development Team')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'FDAcronym'))" + 
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('FDAcronym', '[xxFD]')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'DailyDocumentTitle'))" + 
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('DailyDocumentTitle', '[Your Department] Daily Run List')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'DailyDocumentHeaderLine1'))" + 
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('DailyDocumentHeaderLine1', '[Your daily run list header line 1]')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'DailyDocumentHeaderLine2'))" + 
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('DailyDocumentHeaderLine2', '[Your daily run list header line 2]')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'DailyDocumentFooterPrintedBy'))" + 
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('DailyDocumentFooterPrintedBy', '[[Your FD Acronym] Dispatcher]')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'RunDocumentTitlePrefix'))" + 
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('RunDocumentTitlePrefix', '[Run Document Title Prefix]')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'RunDocumentFooterPrintedBy'))" + 
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('RunDocumentFooterPrintedBy', '[[Your FD Acronym] Dispatcher]')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    // In a LIKE pattern an underscore matches any single character, so names with
                    // an underscore, such as Display_10-8Title or RunInfo_StationCount, are tested
                    // as patterns: the existence check also matches a row whose name differs only
                    // at that position, and the insert is then skipped.
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'Display_10-8Title'))" + 
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('Display_10-8Title', 'Enroute')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'Display_10-23Title'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('Display_10-23Title', 'OnScene')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'Display_10-19Title'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('Display_10-19Title', 'Return')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'Display_10-96Title'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('Display_10-96Title', 'Quarters')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'Display_10-8HospTitle'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('Display_10-8HospTitle', 'To Hosp.')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'Display_10-23HospTitle'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('Display_10-23HospTitle', 'At Hosp.')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'ResourceFireOutText'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('ResourceFireOutText', 'Fire Out')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    // The five email rows seeded from here (sender, user name, password, host,
                    // port) are the ones step 1.2 marks read-only and partly hidden and step 1.11
                    // later re-opens, so their names must stay exactly as written for those
                    // UPDATEs to find them.
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'EmailSender'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('EmailSender', 'dispatch.team@mail.example')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'EmailUsername'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('EmailUsername', 'dispatch.team@mail.example')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'EmailPassword'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('EmailPassword', 'YOUR_EMAIL_PASSWORD')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'EmailHost'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('EmailHost', 'smtp.gmail.com')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'EmailPort'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('EmailPort', '587')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'DeveloperMail'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('DeveloperMail', 'support@vendor.example')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'SendGroupedMessages'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('SendGroupedMessages', 'true')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'WantIAmRespondingTextMsgs'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('WantIAmRespondingTextMsgs', 'true')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'CollectAmbulanceMiles'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('CollectAmbulanceMiles', 'true')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    // ParmValue is nvarchar, so numbers and booleans throughout this method are
                    // stored as text such as '3' or 'true'; StationCountLimit and
                    // RunInfo_StationCount are seeded with the same text but are separate rows
                    // that can later differ.
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'StationCountLimit'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('StationCountLimit', '3')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'RunInfo_StationCount'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('RunInfo_StationCount', '3')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'CalculateRunNumber'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('CalculateRunNumber', 'true')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    // RunNumberYear and HighestRunNumberThisYear are seeded with fixed literals,
                    // not values computed at run time; because of the existence test, a row
                    // already present keeps whatever value it holds and is not reset by rerunning
                    // this step.
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'RunNumberYear'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('RunNumberYear', '2012')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'HighestRunNumberThisYear'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('HighestRunNumberThisYear', '66')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    // The four ...NeededMsg rows are seeded with identical text; each is its own
                    // row, so changing one later leaves the others as they are.
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'EMTsNeededMsg'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('EMTsNeededMsg', 'Urgent!')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'MedicsNeededMsg'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('MedicsNeededMsg', 'Urgent!')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'FireFightersNeededMsg'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('FireFightersNeededMsg', 'Urgent!')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'OperatorsNeededMsg'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue) values ('OperatorsNeededMsg', 'Urgent!')";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // From step 1.3 on, inserts name all four data columns and pass AllowForDisplay
                // and ReadOnlyParameter explicitly, here 1 and 0, so these rows do not depend on
                // the column defaults added in step 1.2.
                case 103: //2012-02-29c
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'SendMessages'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('SendMessages', 'true', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // Single-row step; ShowNetworkStatusDialogs starts as 'true' and is displayed and
                // editable.
                case 104: //2012-04-05a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'ShowNetworkStatusDialogs'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('ShowNetworkStatusDialogs', 'true', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // GroupMessageSize is stored as the text '40'; it fits the 200-character value
                // column like every other value here.
                case 105: //2012-04-20a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'GroupMessageSize'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('GroupMessageSize', '40', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // DefaultSetTimeWhenSubmitting starts as 'false'; as with every step, an existing
                // row with that name keeps its current value.
                case 106: //2012-05-08a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'DefaultSetTimeWhenSubmitting'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('DefaultSetTimeWhenSubmitting', 'false', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // DeptMailAddress is seeded with the same literal address text used for the sender
                // rows in step 1.1; it is a separate row and is not touched by the email updates
                // in 1.2 or 1.11.
                case 107: //2012-05-29b
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'DeptMailAddress'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('DeptMailAddress', 'dispatch.team@mail.example', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // RunInternetPing starts as 'false' and is displayed and editable.
                case 108: //2012-06-02b
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'RunInternetPing'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('RunInternetPing', 'false', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // Step 1.9 seeds three fax rows. DeptFaxNumber gets an empty string, which
                // satisfies the NOT NULL constraint on ParmValue where NULL would not; the other
                // two get fixed text values.
                case 109: //2012-06-05a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'DeptFaxNumber'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('DeptFaxNumber', '', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'DeptFaxRecipient'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('DeptFaxRecipient', 'WELRITRO Fax Recipient', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'FaxSenderName'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('FaxSenderName', 'WELRITRO Dispatch', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // FAXServerName is seeded empty, again as an empty string rather than NULL because
                // ParmValue is NOT NULL.
                case 110: //2012-06-27a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'FAXServerName'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('FAXServerName', '', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // Step 1.11 issues plain UPDATEs with no existence test; a row missing by then is
                // simply not changed. It undoes part of step 1.2: EmailSender and EmailUsername
                // become editable, and EmailPassword, EmailHost and EmailPort become both
                // displayed and editable.
                case 111: //2012-07-01a
                    sql = "update SiteParameters set ReadOnlyParameter = 0 where ParmName like 'EmailSender'";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");	
                    sql = "update SiteParameters set ReadOnlyParameter = 0 where ParmName like 'EmailUsername'";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "update SiteParameters set AllowForDisplay = 1 where ParmName like 'EmailPassword'";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "update SiteParameters set ReadOnlyParameter = 0 where ParmName like 'EmailPassword'";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "update SiteParameters set AllowForDisplay = 1 where ParmName like 'EmailHost'";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "update SiteParameters set ReadOnlyParameter = 0 where ParmName like 'EmailHost'";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "update SiteParameters set AllowForDisplay = 1 where ParmName like 'EmailPort'";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "update SiteParameters set ReadOnlyParameter = 0 where ParmName like 'EmailPort'";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // InactivityTimeoutMins is seeded as the text '0'.
                case 112: //2012-08-16a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'InactivityTimeoutMins'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('InactivityTimeoutMins', '0', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // Step 1.13 is the first to insert rows with ReadOnlyParameter 1; all five rows
                // seeded here stay read-only only until step 1.25 clears that flag for the whole
                // table.
                case 113: //2012-10-11a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'LoginAgainstLDAP'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('LoginAgainstLDAP', 'false', 1, 1)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'GroupAdministrators'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('GroupAdministrators', 'WelritroAdmins', 1, 1)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'GroupDispatchers'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('GroupDispatchers', 'WelritroDispatchers', 1, 1)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'GroupUsers'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('GroupUsers', 'WelritroUsers', 1, 1)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'AllowAutoLogin'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('AllowAutoLogin', 'false', 1, 1)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // WelritroWebSite is also inserted read-only (1, 1), so it too is made editable by
                // step 1.25 when the full path runs.
                case 114: //2012-10-25a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'WelritroWebSite'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('WelritroWebSite', 'http://vendor.example', 1, 1)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // EmailDomain starts as an empty string and UseSMTPCredentials as 'true'; both
                // rows are displayed and editable.
                case 115: //2012-11-12a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'EmailDomain'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('EmailDomain', '', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'UseSMTPCredentials'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('UseSMTPCredentials', 'true', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // Two separate timing rows are seeded with different texts, '0' and '60'; neither
                // is converted or checked here.
                case 116: //2012-11-16a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'BackgroundUpdateTimeForDispatcher'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('BackgroundUpdateTimeForDispatcher', '0', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'BackgroundUpdateTimeForNonDispatcher'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('BackgroundUpdateTimeForNonDispatcher', '60', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // LDAPDomain is seeded empty; the LDAP-related rows from step 1.13 are separate
                // and unaffected.
                case 117: //2012-12-12a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'LDAPDomain'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('LDAPDomain', '', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // Both dwell rows are seeded with the same text '500' but are separate rows.
                case 118: //2012-12-17a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'RunWindowEntryDwell'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('RunWindowEntryDwell', '500', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'RunInfoWindowEntryDwell'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('RunInfoWindowEntryDwell', '500', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // ScheduleAlertTimeOffsets holds several signed integers in one comma-separated
                // string, since each parameter is a single nvarchar value; the whole list has to
                // stay within the 200-character limit of ParmValue.
                case 119: //2013-02-27a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'ScheduleAlertTimeOffsets'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('ScheduleAlertTimeOffsets', '-60,-15,-5,0,5', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // Step 1.20 seeds three independent 'true' switches in three separate guarded
                // statements.
                case 120: //2013-03-23a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'WantBingMaps'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('WantBingMaps', 'true', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'WantMapTab'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('WantMapTab', 'true', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'WantPrePlanTab'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('WantPrePlanTab', 'true', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // AllowFontControl starts as 'true'; step 1.22 adds its companion memory setting
                // as a separate row.
                case 121: //2013-03-26a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'AllowFontControl'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('AllowFontControl', 'true', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // MinMBMemForFontControl is stored as the text '4000'.
                case 122: //2013-03-26b
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'MinMBMemForFontControl'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('MinMBMemForFontControl', '4000', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // IncidentDurationAlarmMins is seeded as the text '0'.
                case 123: //2013-07-11b
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'IncidentDurationAlarmMins'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('IncidentDurationAlarmMins', '0', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // WantQuickUpdatesCycling starts as 'true'. This is the last insert before step
                // 1.25, which also covers this row.
                case 124: //2013-07-16d
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'WantQuickUpdatesCycling'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('WantQuickUpdatesCycling', 'true', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;
 
                // Step 1.25 has no WHERE clause, so every row present at that moment, including
                // those made read-only or hidden by steps 1.2, 1.13 and 1.14, becomes displayed
                // and editable. Rows added by later steps keep the flags their own INSERT
                // supplies.
                case 125: //2013-07-17a
                    sql = "update SiteParameters set AllowForDisplay = 1, ReadOnlyParameter = 0";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                //126 and 127 are not used
 
                case 128: //2013-10-09a
                    // First insert after the 1.25 reset; HoursToSeeAppointments is seeded as '2'
                    // with flags 1 and 0.
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'HoursToSeeAppointments'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('HoursToSeeAppointments', '2', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                case 129: //2013-10-09d
                    // RequiredMdReactFields is a comma-separated list of integers kept in one text
                    // value, the same storage form as ScheduleAlertTimeOffsets.
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'RequiredMdReactFields'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('RequiredMdReactFields', '3,4,5,6,7,8,9,10', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                case 130: //2013-10-12a
                    // VehicleButtonsOnlyReflectAvailability, at 37 characters, is among the longer
                    // names here and still fits the 50-character ParmName column.
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'VehicleButtonsOnlyReflectAvailability'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('VehicleButtonsOnlyReflectAvailability', 'true', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // DetailedReportsLandscapeMode starts as 'true'.
                case 131: //2013-11-28a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'DetailedReportsLandscapeMode'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('DetailedReportsLandscapeMode', 'true', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // WantWeatherInfo starts as 'true'; the rows that configure the weather lookup are
                // added by the next step.
                case 132: //2013-12-20a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'WantWeatherInfo'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('WantWeatherInfo', 'true', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // WeatherDataURL is stored as a template containing !ST! and !CITY! tokens,
                // written exactly as given. The Wx... rows that follow each hold one
                // slash-separated element path as text.
                case 133: //2014-01-03a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'WeatherDataURL'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('WeatherDataURL', 'http://api.wunderground.com/api/YOUR_API_KEY/conditions/q/!ST!/!CITY!.xml', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'WxNodeCity'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('WxNodeCity', 'response/current_observation/display_location/city', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'WxNodeState'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('WxNodeState', 'response/current_observation/display_location/state', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'WxNodeZip'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('WxNodeZip', 'response/current_observation/display_location/zip', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'WxNodeWindDir'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('WxNodeWindDir', 'response/current_observation/wind_dir', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'WxNodeWindSpeed'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('WxNodeWindSpeed', 'response/current_observation/wind_mph', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'WxNodeWindGust'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('WxNodeWindGust', 'response/current_observation/wind_gust_mph', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'WxNodeTempF'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('WxNodeTempF', 'response/current_observation/temp_f', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'WxNodeSky'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('WxNodeSky', 'response/current_observation/weather', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // AgencyListOrder is seeded as an empty string.
                case 134: //2014-01-07a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'AgencyListOrder'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('AgencyListOrder', '', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // AgencyShortName is seeded as an empty string.
                case 135: //2014-01-18a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'AgencyShortName'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('AgencyShortName', '', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // DispatchZip is seeded with a fixed five-digit text value.
                case 136: //2014-01-30b
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'DispatchZip'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('DispatchZip', '61111', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // ZipRangeMiles is stored as the text '275'.
                case 137: //2014-03-18b
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'ZipRangeMiles'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('ZipRangeMiles', '275', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // Step 1.38 seeds four rows; ResponseArgumentOutOfRange holds the literal word
                // EXCEPTION_RECOVERABLE, one of the two words the Response... rows in this step
                // and the next use.
                case 138: //2014-05-20c
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'HeloPosUpdateTimerValue'))" +
						    "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('HeloPosUpdateTimerValue', '10', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");
					sql = "if (not exists(select * from SiteParameters where ParmName like 'MaxRetries'))" +
						    "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('MaxRetries', '5', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");
					sql = "if (not exists(select * from SiteParameters where ParmName like 'useSSL'))" +
						    "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('useSSL', 'true', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");
					sql = "if (not exists(select * from SiteParameters where ParmName like 'ResponseArgumentOutOfRange'))" +
						    "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('ResponseArgumentOutOfRange', 'EXCEPTION_RECOVERABLE', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");

					break;

                // Step 1.39 issues fourteen guarded inserts: Response... rows holding
                // EXCEPTION_RECOVERABLE or EXCEPTION_UNRECOVERABLE as text, two credential
                // switches, and three display titles.
                case 139: //2014-08-21f
					sql = "if (not exists(select * from SiteParameters where ParmName like 'ResponseArgumentNull'))" +
						    "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('ResponseArgumentNull', 'EXCEPTION_RECOVERABLE', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");
					sql = "if (not exists(select * from SiteParameters where ParmName like 'ResponseObjectDisposed'))" +
						    "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('ResponseObjectDisposed', 'EXCEPTION_RECOVERABLE', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");
					sql = "if (not exists(select * from SiteParameters where ParmName like 'ResponseInvalidOperation'))" +
						    "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('ResponseInvalidOperation', 'EXCEPTION_RECOVERABLE', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");
					sql = "if (not exists(select * from SiteParameters where ParmName like 'ResponseInvalidCredential'))" +
						    "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('ResponseInvalidCredential', 'EXCEPTION_RECOVERABLE', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");
					sql = "if (not exists(select * from SiteParameters where ParmName like 'ResponseAuthentication'))" +
						    "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('ResponseAuthentication', 'EXCEPTION_RECOVERABLE', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");
					sql = "if (not exists(select * from SiteParameters where ParmName like 'ResponseSMTP1'))" +
						    "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('ResponseSMTP1', 'EXCEPTION_UNRECOVERABLE', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");
					sql = "if (not exists(select * from SiteParameters where ParmName like 'ResponseSMTP2'))" +
						    "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('ResponseSMTP2', 'EXCEPTION_RECOVERABLE', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");
					sql = "if (not exists(select * from SiteParameters where ParmName like 'ResponseSMTP3'))" +
						    "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('ResponseSMTP3', 'EXCEPTION_UNRECOVERABLE', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");
					sql = "if (not exists(select * from SiteParameters where ParmName like 'ResponseGeneral'))" +
						    "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('ResponseGeneral', 'EXCEPTION_UNRECOVERABLE', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");
					sql = "if (not exists(select * from SiteParameters where ParmName like 'UseCreds'))" +
						    "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('UseCreds', 'true', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");
					sql = "if (not exists(select * from SiteParameters where ParmName like 'UseDefaultCredentials'))" +
						    "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('UseDefaultCredentials', 'false', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");
					sql = "if (not exists(select * from SiteParameters where ParmName like 'DisplayMoveUpTitle'))" +
						    "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('DisplayMoveUpTitle', 'Move Up', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");
					sql = "if (not exists(select * from SiteParameters where ParmName like 'DisplayStartMilesTitle'))" +
						    "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('DisplayStartMilesTitle', 'Start Mi.', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");
					sql = "if (not exists(select * from SiteParameters where ParmName like 'DisplayEndMilesTitle'))" +
						    "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('DisplayEndMIlesTitle', 'End Mi.', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");

					break;

                // Step 1.40 seeds six DevMsgFor... rows, each starting as 'true'.
                case 140: //2014-11-06c
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'DevMsgForIncidentClosed'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('DevMsgForIncidentClosed', 'true', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'DevMsgForIncidentReopenedInBkgnd'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('DevMsgForIncidentReopenedInBkgnd', 'true', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    sql = "if (not exists(select * from SiteParameters where ParmName like 'DevMsgForUnrecoverableEmailError'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('DevMsgForUnrecoverableEmailError', 'true', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'DevMsgForGenericException'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('DevMsgForGenericException', 'true', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'DevMsgForFailedImageLoad'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('DevMsgForFailedImageLoad', 'true', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'DevMsgForInsufficientMemory'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('DevMsgForInsufficientMemory', 'true', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // UseCachedMaps starts as 'false'; the mode used with it is added by step 1.42.
                case 141: //2014-12-08a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'UseCachedMaps'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('UseCachedMaps', 'false', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // Step 1.42 is the first reached only through the single-step Execute overload.
                // The value is built by concatenating GMap.NET's AccessMode.ServerAndCache into
                // the SQL; C# string concatenation calls the enum's ToString, so the row stores
                // the member name ServerAndCache, not its numeric value.
                case 142: //2014-10-12a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'CachedMapsMode'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('CachedMapsMode', '" + GMap.NET.AccessMode.ServerAndCache + "', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // UseREACTPatientInitials starts as 'true'.
                case 143: //2015-04-20a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'UseREACTPatientInitials'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('UseREACTPatientInitials', 'true', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // Step 1.44 seeds five rows; RefFac, RecUnit and runTransportDest all start with
                // the same text, 'hosp'.
                case 144: //2015-05-07a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'RefFac'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('RefFac', 'hosp', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'RefPhys'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('RefPhys', 'doctor', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'RecUnit'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('RecUnit', 'hosp', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'RecPhys'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('RecPhys', 'react', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'runTransportDest'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('runTransportDest', 'hosp', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // Two rows with names prefixed Local..., each with its own short text value.
                case 145: //2015-05-13a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'LocalRefFac'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('LocalRefFac', 'lHosp', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'LocalRunTransportDest'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('LocalRunTransportDest', 'lDest', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // RareRefFac is seeded with the text 'rareFac'.
                case 146: //2015-06-04a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'RareRefFac'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('RareRefFac', 'rareFac', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

				// Step 1.47 seeds four GIS rows; GisLicensed starts as 'false', and the user name
				// and password rows start as literal text.
				case 147: //2015-10-13a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'GisLicensed'))" +
							"\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('GisLicensed', 'false', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'GisURL'))" +
							"\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('GisURL', 'http://gis.county.example/', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");
					sql = "if (not exists(select * from SiteParameters where ParmName like 'GISUserName'))" +
							"\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('GISUserName', 'username', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");
					sql = "if (not exists(select * from SiteParameters where ParmName like 'GisPassword'))" +
							"\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('GisPassword', 'password', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");
					break;

				// GisWebSite is a separate row from the GisURL row of step 1.47; each is seeded
				// independently.
				case 148: //2015-10-16a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'GisWebSite'))" +
							"\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('GisWebSite', 'http://gis.county.example', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");

					break;

                // mappingProvider is stored as the text 'BingHybridMap'.
                case 149: //2015-10-21a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'mappingProvider'))" +
							"\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('mappingProvider', 'BingHybridMap', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");

					break;

                // RequiredIFTFields uses the same comma-separated integer list form as
                // RequiredMdReactFields.
                case 150: //2016-01-14a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'RequiredIFTFields'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('RequiredIFTFields', '1,2,3', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // RunNumberDigits is stored as the text '5'.
                case 151: //2016-01-26a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'RunNumberDigits'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('RunNumberDigits', '5', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // VehicleListByDepartment starts as 'false'.
                case 152: //2016-01-28a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'VehicleListByDepartment'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('VehicleListByDepartment', 'false', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // NewsDescriptionVisible starts as 'true'.
                case 153: //2016-03-02a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'NewsDescriptionVisible'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('NewsDescriptionVisible', 'true', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

				// AgencyId is seeded as an empty string.
				case 154: //2016-10-30a
					sql = "if (not exists(select * from SiteParameters where ParmName like 'AgencyId'))" +
							"\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('AgencyId', '', 1, 0)";
					this.ExecuteNonQuery(sql, "PopulateDataSet");

					break;

                // MCIType is seeded with the same text 'hosp' used by several step 1.44 rows.
                case 155: //2017-01-15a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'MCIType'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('MCIType', 'hosp', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // EmRepFDCode is seeded as an empty string.
                case 156: //2017-01-25a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'EmRepFDCode'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('EmRepFDCode', '', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // ShowDispatchTime starts as 'false'.
                case 157: //2017-02-02a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'ShowDispatchTime'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('ShowDispatchTime', 'false', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // ReportDispatchTimeToEmRep starts as 'false'; it is the last step before the run
                // of cases reached through derived versions.
                case 158: //2017-02-15a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'ReportDispatchTimeToEmRep'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('ReportDispatchTimeToEmRep', 'false', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;
                //159 is skipped since it is all routines

                case 160: //2017-02-17a
                    // Reached from Execute with minV 60 derived from change number 160; seeds two
                    // rows with empty strings.
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'EsoFdCode'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('EsoFdCode', '', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'EsoFdGuid'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('EsoFdGuid', '', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;
                //161 is skipped since it is all routines

                case 162: //2017-02-19b
                    // Reached with version 1.62; ESOTestMode starts as 'true'.
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'ESOTestMode'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('ESOTestMode', 'true', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                case 163: //2017-02-27a
                    // Reached with version 1.63; AgencyStatusActive starts as 'true'.
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'AgencyStatusActive'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('AgencyStatusActive', 'true', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                // 164 has no statements of its own and falls into 165, so both numbers run the
                // same four inserts. If both are run, the existence tests make the second pass add
                // nothing; each call records only its own version.
                case 164:
                case 165: //2017-03-02a
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'SnppHost'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('SnppHost', '', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'SnppPort'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('SnppPort', '7777', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'SnppSender'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('SnppSender', '5124', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'SnppPassword'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('SnppPassword', 'YOUR_SNPP_PASSWORD', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;

                case 166: //2017-03-04a
                    // SnppDebug is stored as the text '1', not 'true'.
                    sql = "if (not exists(select * from SiteParameters where ParmName like 'SnppDebug'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into SiteParameters (ParmName, ParmValue, AllowForDisplay, ReadOnlyParameter) values ('SnppDebug', '1', 1, 0)";
                    this.ExecuteNonQuery(sql, "PopulateDataSet");

                    break;
            }

            // Runs for every number, matched or not. If any ExecuteNonQuery call above throws, the
            // exception leaves this method before this line, so the version is not recorded.
            this.SetVersionInfo(entityType, entityName, majV, minV);
        }
    }

}
