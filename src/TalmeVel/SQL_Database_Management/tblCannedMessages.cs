/*
 * Keeps the CannedMessages table on the primary database; the secondary database is skipped by
 * both entry points. The two-argument Execute creates the table at version 1.0 when it is absent.
 * The versioned Execute applies change 101, which seeds one starter message. That change runs only
 * when CheckForUpdate returns false for Table, CannedMessages and version 1.1, and PopulateDataSet
 * ends with SetVersionInfo for those same versions.
 */
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace TalmeVel.SQL_Database_Management
{
    internal class tblCannedMessages : SqlDbMgmt
    {
        string entityName = "CannedMessages";
        string entityType = "Table";

        public tblCannedMessages() : base()
        {
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            // we no longer send canned messesages via the secondary DB

            if (isPrimary)
            {
                Prepare(conn, false);

                if (!CheckTableExists(entityName))
                {
                    CreateTable(1, 0);
                }

                // get the definition of the table so we can check individual columns
                GetTableSchema(entityName);
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            if (isPrimary)
			{
				Prepare(conn, false);
				FillRoutinesTable(true);

                // check if we've already done this change
                if (changeNumber == 101)
                {
                    // Change 101 maps to version 1.1, the same pair that PopulateDataSet passes to
                    // SetVersionInfo.
                    if (!CheckForUpdate(entityType, entityName, 1, 1))
                    {
                        PopulateDataSet(1, 1);
                    }
                }
            }
        }

        private void ManageKeysAndIndices(int majorVersion, int minorVersion)
        {
            string script = "";

            if (!string.IsNullOrEmpty(script))
            {
                ExecuteNonQuery(script, "ManageKeysAndIndices");
            }

            // MUST call SetVersionInfo for this version!!!!!!!!!!!!!!!!!
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

        private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
        {
            string script = "";

            if (!string.IsNullOrEmpty(script))
            {
                ExecuteNonQuery(script, "AddColumns");

                // MUST call SetVersionInfo for this version!!!!!!!!!!!!!!!!!
                SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
            }
        }

        private void CreateTable(int majorVersion, int minorVersion)
        {
            StringBuilder sb = new StringBuilder();

            // The table has only the name and text columns, with no key or identity, so the schema
            // does not stop two rows from sharing a MessageName; the seed script guards against
            // duplicates itself.
            sb.Append("\r\n\t\t\t\tSET ANSI_NULLS ON\r\n\t\t\t\tSET QUOTED_IDENTIFIER ON\r\n\t\t\t\tCREATE TABLE [dbo].[CannedMessages](\r\n\t\t\t\t\t[MessageName] [nvarchar](50) NOT NULL,\r\n\t\t\t\t\t[MessageText] [nvarchar](255) NOT NULL\r\n\t\t\t\t) ON [PRIMARY]\r\n\t\t\t\t");
			
			ExecuteNonQuery(sb.ToString(), "CreateTable");

            // MUST call SetVersionInfo for this version!!!!!!!!!!!!!!!!!
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

        private void PopulateDataSet(int majV, int minV)
        {
            string script = "";

            // For example, majV 1 and minV 1 give 101, the only case handled below.
            int changeNumber = (majV * 100) + minV;

            // Any other change number falls through without running SQL, but the version is still
            // recorded after the switch.
            switch (changeNumber)
            {
                case 101:
                    // LIKE with no wildcard characters matches just this message name, so the
                    // insert is skipped whenever a row with that name already exists, and running
                    // the script again adds no second copy.
                    script = "if (not exists(select * from CannedMessages where MessageName like 'First Canned Message'))" +
                            "\r\n\t\t\t\t\t\t\t\tinsert into CannedMessages (MessageName, MessageText) " +
									"values ('First Canned Message', 'This is a message. Replace <these characters> to send the message.')";
                    ExecuteNonQuery(script, "PopulateDataSet");
                    break;
            }
            // MUST call SetVersionInfo for this version!!!!!!!!!!!!!!!!!
            SetVersionInfo(entityType, entityName, majV, minV);
        }
    }
}
