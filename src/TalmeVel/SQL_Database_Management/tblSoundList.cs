/*
 * Creates and seeds the SoundList table, which pairs a trigger event name with a sound file name
 * and a volume. Execute acts only on the primary connection. It prepares the shared base state,
 * creates the table at version 1.2 if it is missing, and reads its schema. It then seeds four
 * default rows when CheckForUpdate reports false for version 1.3. Each step that changes the
 * database ends with SetVersionInfo for the same entity type and name.
 */
using TalmeVel;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Data;


namespace TalmeVel.SQL_Database_Management
{
	internal class tblSoundList : SqlDbMgmt
	{
		private string entityName = "SoundList";
		private string entityType = "Table";


		public tblSoundList() : base()
		{

		}

		/// <summary>
		/// Non-primary calls do nothing at all, so the table is created and seeded only through the
		/// primary connection.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			if(isPrimary == true)
			{
				Prepare(conn, false);

				if(CheckTableExists(entityName) == false)
				{
					// The table is created at 1.2, and the seed step below is gated separately on
					// 1.3, so a fresh table is still seeded in the same call.
					CreateTable(1, 2);
				}

				GetTableSchema(entityName);
				

				if(CheckForUpdate(entityType, entityName, 1, 3) == false)
				{
					PopulateDataSet(1, 3);
				}
			}
		}



		/// <summary>
		/// The change number is ignored; this overload only prepares the base state and fills the
		/// routines table.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		

		private void CreateTable(int majorVersion, int minorVersion)
		{
			string sql = @"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[SoundList](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[TriggerEvent] [nvarchar](50) NOT NULL,
					[Sound] [nvarchar](50) NOT NULL,
					[Volume] [int] NOT NULL default(0),
				 CONSTRAINT [PK_SoundList] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				";
				
			ExecuteNonQuery(sql, "CreateTable");

			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}


		private void PopulateDataSet(int majV, int minV)
		{
			string sql;
			// Folds the version pair into one key, so 1.3 becomes 1 * 100 + 3 = 103 and matches
			// the case below.
			int VersionKey = majV * 100 + minV;
			switch (VersionKey)
			{
				case 103:
					// Each insert is guarded by the idx it would receive. On an empty table,
					// IDENTITY(1,1) gives idx 1 to 4 to the four inserts in order, so a rerun
					// skips rows already present.
					sql = "if (not exists(select * from SoundList where idx = 1))insert into SoundList (TriggerEvent, Sound, Volume) values ('Add Vehicle', 'Pop.wav', 40)";
					ExecuteNonQuery(sql, "PopulateDataSet");
					sql = "if (not exists(select * from SoundList where idx = 2))insert into SoundList (TriggerEvent, Sound, Volume) values ('Modify Vehicle Time', 'PopSubdued.Wav', 40)";
					ExecuteNonQuery(sql, "PopulateDataSet");
					sql = "if (not exists(select * from SoundList where idx = 3))insert into SoundList (TriggerEvent, Sound, Volume) values ('Helicopter and Run Timers', 'Beep.wav', 40)";
					ExecuteNonQuery(sql, "PopulateDataSet");
					sql = "if (not exists(select * from SoundList where idx = 4))insert into SoundList (TriggerEvent, Sound, Volume) values ('Scheduled Notification', 'Pager.wav', 25)";
					ExecuteNonQuery(sql, "PopulateDataSet");
					break;
			}
			// The version is recorded even when no case matches, so any other key is marked as
			// applied without inserting rows.
			SetVersionInfo(entityType, entityName, majV, minV);
		}



	}

}
