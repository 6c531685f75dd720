/*
 * Creates and upgrades three tables, CommonAddresses, Dispatchers and PrePlans, with one SqlDbMgmt
 * subclass each. Execute(conn, isPrimary) prepares the connection and creates the table at version
 * 1.0 when CheckTableExists reports it missing. It then reads the schema and applies each later
 * version step in ascending order whenever CheckForUpdate returns false for it. A step's version
 * pair becomes the change number major*100 + minor (1, 2 gives 102), which selects the SQL in a
 * switch; an unknown number produces no SQL. The three-argument Execute only prepares and fills
 * the routines table.
 */
using System.Data.SqlClient;
using System.Data;

namespace TalmeVel.SQL_Database_Management
{
    /// <summary>
    /// CommonAddresses goes through 1.0 (create), 1.1 (Notation column) and 1.2 (primary key on
    /// idx); the procedures that insert or update Notation need 1.1.
    /// </summary>
    class OBStblCommonAddresses : SqlDbMgmt
    {
        string entityName = "CommonAddresses";
        string entityType = "Table";

        public OBStblCommonAddresses()
        {
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);

            if (!CheckTableExists(entityName))
                CreateTable(1, 0);

            DataTable tableSchema = GetTableSchema(entityName);

            // The steps run in version order and each is checked on its own, so a freshly created
            // table gets all of them in one call. The schema is read once, before step 1.1, and
            // AddColumns checks it for the Notation column.
            if (!CheckForUpdate(entityType, entityName, 1, 1)) AddColumns(tableSchema, 1, 1);
            if (!CheckForUpdate(entityType, entityName, 1, 2)) ManageKeysAndIndices(1, 2);
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        /// <summary>
        /// Step 1.2 adds a clustered primary key on idx unless TestKeyOrIndexExists finds it. The
        /// version is recorded in either case, so an existing key still moves the table to 1.2.
        /// </summary>
        void ManageKeysAndIndices(int majorVersion, int minorVersion)
        {
            string sql = "";

            int changeNumber = majorVersion * 100 + minorVersion;
            switch (changeNumber)
            {
                case 102:
                    if (!TestKeyOrIndexExists(entityName, "PK_CommonAddresses"))
                    {
                        sql = "ALTER TABLE " + entityName + " ADD CONSTRAINT PK_CommonAddresses PRIMARY KEY CLUSTERED (idx)";
                        break;
                    }
                    break;
                default:
                    break;
            }

            if (!(string.IsNullOrEmpty(sql)))
            {
                ExecuteNonQuery(sql, "ManageKeysAndIndices");
            }

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

        /// <summary>
        /// Step 1.1 adds Notation as NOT NULL with a default, which existing rows receive because
        /// the column cannot be null. The version is recorded only when the ALTER was issued; if
        /// the column already exists, no SQL runs and this method writes no version.
        /// </summary>
        void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
        {
            string sql = "";

            int changeNumber = majorVersion * 100 + minorVersion;
            switch (changeNumber)
            {
                case 101:
                    if (!SqlDbMgmt.TestColumnExists(tableSchema, "Notation"))
                    {
                        sql = "ALTER TABLE [dbo].[CommonAddresses] ADD Notation [nvarchar](255) NOT NULL default ''";
                        break;
                    }
                    break;
                default:
                    break;
            }

            if (!(string.IsNullOrEmpty(sql)))
            {
                ExecuteNonQuery(sql, "AddColumns");

                SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
            }
        }

        /// <summary>
        /// Version 1.0 has no key and no Notation column; both come from later steps.
        /// </summary>
        void CreateTable(int majorVersion, int minorVersion)
        {
            string sql = @"
					CREATE TABLE [dbo].[CommonAddresses](
						[idx] [int] IDENTITY(1,1) NOT NULL,
						[LocationOrName] [nvarchar](255) NULL,
						[StreetAddress] [nvarchar](255) NULL,
						[AptSuite] [nvarchar](30) NULL,
						[City] [nvarchar](50) NULL,
						[State] [nchar](2) NULL,
						[Zip] [nvarchar](10) NULL,
						[Phone] [nvarchar](50) NULL
					) ON [PRIMARY]
				";

            ExecuteNonQuery(sql, "CreateTable");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }

    /// <summary>
    /// Dispatchers is created at 1.0 with idx as the clustered primary key; step 1.1 changes no
    /// table structure and instead updates Members.
    /// </summary>
    class OBStblDispatchers : SqlDbMgmt
    {
        string entityName = "Dispatchers";
        string entityType = "Table";

        public OBStblDispatchers()
        {
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);

            if (!CheckTableExists(entityName))
                CreateTable(1, 0);

            DataTable tableSchema = GetTableSchema(entityName);

            if (!CheckForUpdate(entityType, entityName, 1, 1)) TransferDataToMembers(tableSchema, 1, 1);
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        /// <summary>
        /// Step 1.1 sets role 2 on Members whose role is 1 and whose 'Surname, GivenName' text
        /// equals a Dispatcher name; for example, Surname 'X' and GivenName 'Y' give 'X, Y'. The
        /// version is recorded only after that update has run.
        /// </summary>
        void TransferDataToMembers(DataTable tableSchema, int majorVersion, int minorVersion)
        {
            string sql = "";

            int changeNumber = majorVersion * 100 + minorVersion;
            switch (changeNumber)
            {
                case 101:
                    sql = "update Members set role = 2 where role = 1 and Surname + ', ' + GivenName in (select Dispatcher from Dispatchers)";
                    break;
                default:
                    break;
            }

            if (!(string.IsNullOrEmpty(sql)))
            {
                ExecuteNonQuery(sql, "TransferDataToMembers");

                SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
            }
        }



        void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
        {
            string sql = "";

            int changeNumber = majorVersion * 100 + minorVersion;
            switch (changeNumber)
            {
                default:
                    break;
            }

            if (!(string.IsNullOrEmpty(sql)))
            {
                ExecuteNonQuery(sql, "AddColumns");

                SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
            }
        }

        void CreateTable(int majorVersion, int minorVersion)
        {
            string sql = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[Dispatchers](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[Dispatcher] [nvarchar](50) NOT NULL,
				 CONSTRAINT [PK_Dispatchers] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				";


            ExecuteNonQuery(sql, "CreateTable");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }

    /// <summary>
    /// PrePlans is created at 1.0 with idx as the clustered primary key. Step 1.1 adds a
    /// nonclustered index on street, city, state and zip, the columns GetAddressFromPreplanTable
    /// filters on.
    /// </summary>
    class OBStblPrePlans : SqlDbMgmt
    {
        string entityName = "PrePlans";
        string entityType = "Table";

        public OBStblPrePlans()
        {
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);

            if (!CheckTableExists(entityName))
                CreateTable(1, 0);

            GetTableSchema(entityName);

            if (!CheckForUpdate(entityType, entityName, 1, 1)) ManageKeysAndIndices(1, 1);
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        /// <summary>
        /// As with the CommonAddresses key step, the version is recorded even when the index
        /// already exists and no SQL runs.
        /// </summary>
        void ManageKeysAndIndices(int majorVersion, int minorVersion)
        {
            string sql = "";

            int changeNumber = majorVersion * 100 + minorVersion;
            switch (changeNumber)
            {
                case 101:
                    if (!TestKeyOrIndexExists(entityName, "IX_PrePlans_1"))
                    {
                        sql = "CREATE NONCLUSTERED INDEX IX_PrePlans_1 ON " + entityName + "(streetAddress, city, state, zip)";
                        break;
                    }
                    break;
                default:
                    break;
            }

            if (!(string.IsNullOrEmpty(sql)))
            {
                ExecuteNonQuery(sql, "ManageKeysAndIndices");
            }

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

        void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
        {
            string sql = "";

            int changeNumber = majorVersion * 100 + minorVersion;
            switch (changeNumber)
            {
                default:
                    break;
            }

            if (!(string.IsNullOrEmpty(sql)))
            {
                ExecuteNonQuery(sql, "AddColumns");

                SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
            }
        }

        void CreateTable(int majorVersion, int minorVersion)
        {
            string sql = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[PrePlans](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[StreetAddress] [nvarchar](100) NOT NULL,
					[City] [nvarchar](50) NOT NULL,
					[State] [nchar](10) NOT NULL,
					[Zip] [int] NOT NULL,
					[PrePlanFile] [varbinary](max) NULL,
					[FileName] [nvarchar](255) NULL,
				 CONSTRAINT [PK_PrePlans] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				";

            ExecuteNonQuery(sql, "CreateTable");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
