/*
 * Brings the Activity_Vehicle table up to date through numbered version steps. The table links an
 * activity to a vehicle and holds several time and mileage columns. Execute creates the table if
 * it is missing, then adds columns and keys for versions 1.3 to 1.8; it runs no step 1.1 or 1.2.
 * The change-number Execute handles change 109, which fills HospitalName from the HospitalNames
 * table and then adds two VehicleID indexes. Every step records its version under the entityName
 * and entityType fields, and each version becomes a case key of major*100+minor.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
      class tblActivity_Vehicle : SqlDbMgmt
      {
            private string entityName = "Activity_Vehicle";
            private string entityType = "Table";

            public tblActivity_Vehicle()
            {
            }
            public override void Execute(SqlConnection conn, bool isPrimary)
            {

                  this.Prepare(conn,false);

                  // CreateTable adds foreign keys to the Activity and Vehicles tables, so those
                  // tables must already exist when it runs.
                  if (!this.CheckTableExists(entityName))
                        this.CreateTable(1, 0);

                  // Read once here; steps 1.3, 1.7 and 1.8 test their columns against this
                  // snapshot, not against columns added during this call.
                  DataTable schema = this.GetTableSchema(entityName);

                  if (!this.CheckForUpdate(entityType, entityName, 1, 3))
                        this.AddColumns(schema, 1, 3);

                  if (!this.CheckForUpdate(entityType, entityName, 1, 4))
                        this.ManageKeysAndIndices(1, 4);

                  if (!this.CheckForUpdate(entityType, entityName, 1, 5))
                        this.ManageKeysAndIndices(1, 5);

                  if (!this.CheckForUpdate(entityType, entityName, 1, 6))
                        this.ManageKeysAndIndices(1, 6);

                  if (!this.CheckForUpdate(entityType, entityName, 1, 7))
                        this.AddColumns(schema, 1, 7);      // hospitalname

                  // A table built by CreateTable already has Alias, so on such a table step 1.8
                  // finds it and records nothing.
                  if (!this.CheckForUpdate(entityType, entityName, 1, 8))
                        this.AddColumns(schema, 1, 8);      // Alias
            }

         public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
         {

            // This just executes those routines pertaining to this table

            this.Prepare(conn,false);
            this.FillRoutinesTable(true);

            // Only change 109 runs steps, and the order matters: step 1.9 needs the HospitalName
            // column from step 1.7, and index 4 in step 1.11 includes HospitalName and Alias.
            switch (changeNumber)
            {
                  case 109:
                  if (!this.CheckForUpdate(entityType, entityName, 1, 9))
                               this.ModifyData(1, 9);

                        if (!this.CheckForUpdate(entityType, entityName, 1, 10))
                               this.ManageKeysAndIndices(1, 10);

                        if (!this.CheckForUpdate(entityType, entityName, 1, 11))
                               this.ManageKeysAndIndices(1, 11);
                        break;
            }
         }

            /// <summary>
            /// Fills HospitalName for rows that have an empty name and a Hospital other than -1, by
            /// looking up that Hospital value as idx in HospitalNames. If no row matches, isnull
            /// turns the missing value into '', so the name stays empty. For example a row with
            /// Hospital 3 and no name takes the HospitalName of the HospitalNames row whose idx is
            /// 3. Other keys do nothing and record no version.
            /// </summary>
            private void ModifyData(int majorVersion, int minorVersion)
            {
                  int key = majorVersion * 100 + minorVersion;

                  if (key == 109)
                  {
                        string sql = @"
						update Activity_Vehicle 
							set HospitalName = isnull((select HospitalName from HospitalNames where idx = Hospital), '') 
						where hospitalname = '' and hospital != -1";
                        ExecuteNonQuery(sql, "ModifyData");
                        this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
                  }
            }
            /// <summary>
            /// Each key or index is created only if TestKeyOrIndexExists finds no object of that
            /// name, and the version is recorded even when nothing ran. A table made by CreateTable
            /// already has PK_Activity_Vehicle, so on such a table step 1.4 only records the
            /// version.
            /// </summary>
            private void ManageKeysAndIndices(int majorVersion, int minorVersion)
            {
                  string sql = "";

                  switch (majorVersion * 100 + minorVersion)
                  {
                        case 104:

                              if (!TestKeyOrIndexExists(entityName, "PK_Activity_Vehicle"))
                                    sql = "ALTER TABLE " + entityName + " ADD CONSTRAINT PK_Activity_Vehicle PRIMARY KEY CLUSTERED (idx)";

                              break;

                        case 105:

                              if (!TestKeyOrIndexExists(entityName, "IX_Activity_Vehicle_1"))
                                    sql = "CREATE NONCLUSTERED INDEX IX_Activity_Vehicle_1 ON " + entityName + "(Activity)";

                              break;
                        case 106:
                              if (!TestKeyOrIndexExists(entityName, "IX_Activity_Vehicle_2"))
                                    sql = "CREATE NONCLUSTERED INDEX IX_Activity_Vehicle_2 ON " + entityName + "(Activity desc)";

                              break;

                        case 110:
                              if (!TestKeyOrIndexExists(entityName, "IX_Activity_Vehicle_3"))
                                    sql = "CREATE NONCLUSTERED INDEX IX_Activity_Vehicle_3 ON Activity_Vehicle (VehicleID)";

                              break;
                        // Index 4 has the same key as index 3 but also stores Activity, Alias and
                        // HospitalName, so a lookup by VehicleID that reads only these columns can
                        // be answered from the index alone.
                        case 111:
                              if (!TestKeyOrIndexExists(entityName, "IX_Activity_Vehicle_4"))
                                    sql = "CREATE NONCLUSTERED INDEX IX_Activity_Vehicle_4 ON Activity_Vehicle (VehicleID) INCLUDE(Activity, Alias, HospitalName)";

                              break;
                  }
                  if (!String.IsNullOrEmpty(sql))
                  {
                        ExecuteNonQuery(sql, "ManageKeysAndIndices");
                  }
                  this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
            }
            /// <summary>
            /// Adds one column per key when the schema snapshot lacks it. The version is recorded
            /// only when a statement ran, so a column already present leaves that version
            /// unrecorded.
            /// </summary>
            private void AddColumns(DataTable tableSchema, int majorVersion, int minorVersion)
            {
                  string sql = "";

                  switch (majorVersion * 100 + minorVersion)
                  {
                        case 103:                           // crew list
                              // crewList is fixed-length nchar(800), so stored values are padded
                              // with spaces to 800 characters.
                              if (!SqlDbMgmt.TestColumnExists(tableSchema, "crewList"))
                                    sql = "ALTER TABLE [dbo].[Activity_Vehicle] ADD crewList [nchar](800) NOT NULL default ''";
                              break;

                        case 107:                           // hospital name [sql 107]
                              if (!SqlDbMgmt.TestColumnExists(tableSchema, "HospitalName"))
                                    sql = "ALTER TABLE [dbo].[Activity_Vehicle] ADD HospitalName [nvarchar](200) NOT NULL default ''";

                              break;

                        case 108:                           // Alias [sql 108]
                              if (!SqlDbMgmt.TestColumnExists(tableSchema, "Alias"))
                                    sql = "ALTER TABLE [dbo].[Activity_Vehicle] ADD Alias [nchar](10) NULL";
                              break;
                  }

                  if (!String.IsNullOrEmpty(sql))
                  {
                        this.ExecuteNonQuery(sql, "AddColumns");
                        this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
                  }
            }

            /// <summary>
            /// Hospital and MoveUp default to 0. ModifyData skips only a Hospital of -1, so a row
            /// left at the default 0 is looked up like any other hospital number.
            /// </summary>
            private void CreateTable(int majorVersion, int minorVersion)
            {
                  string sql = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[Activity_Vehicle](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[Activity] [int] NOT NULL,
					[VehicleID] [int] NOT NULL,
					[T_10_8] [datetime] NULL,
					[T_10_23] [datetime] NULL,
					[T_10_8_H] [datetime] NULL,
					[T_10_23_H] [datetime] NULL,
					[T_10_19] [datetime] NULL,
					[T_10_96] [datetime] NULL,
					[StartMileage] [float] NULL,
					[EndMileage] [float] NULL,
					[Hospital] [int] NOT NULL,
					[MoveUp] [bit] NOT NULL,
					[Alias] [nchar](10) NULL,
				 CONSTRAINT [PK_Activity_Vehicle] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				ALTER TABLE [dbo].[Activity_Vehicle]  WITH CHECK ADD  CONSTRAINT [FK_Activity_Vehicle_Activity] FOREIGN KEY([Activity])
				REFERENCES [dbo].[Activity] ([idx])
				ALTER TABLE [dbo].[Activity_Vehicle] CHECK CONSTRAINT [FK_Activity_Vehicle_Activity]
				ALTER TABLE [dbo].[Activity_Vehicle]  WITH CHECK ADD  CONSTRAINT [FK_Activity_Vehicle_Vehicles] FOREIGN KEY([VehicleID])
				REFERENCES [dbo].[Vehicles] ([idx])
				ALTER TABLE [dbo].[Activity_Vehicle] CHECK CONSTRAINT [FK_Activity_Vehicle_Vehicles]
				ALTER TABLE [dbo].[Activity_Vehicle] ADD  CONSTRAINT [DF_Activity_Vehicle_Hospital]  DEFAULT ((0)) FOR [Hospital]
				ALTER TABLE [dbo].[Activity_Vehicle] ADD  CONSTRAINT [DF_Activity_Vehicle_MoveUp]  DEFAULT ((0)) FOR [MoveUp]
				";

                  ExecuteNonQuery(sql, "CreateTable");
                  this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
            }
      }
}
