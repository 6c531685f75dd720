/*
 * Creates the WeatherInfo table, recorded as version 1.0, but only when the connection is the
 * primary one; on secondary connections the two-argument Execute does nothing. The three-argument
 * Execute prepares and refreshes stored routines regardless of isPrimary.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace TalmeVel.SQL_Database_Management
{
	class tblWeatherInfo : SqlDbMgmt
	{
		private string entityName = "WeatherInfo";
		private string entityType = "Table";

		public tblWeatherInfo()
		{
        }

		/// <summary>
		/// Always executed.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			if (isPrimary)
			{
				Prepare(conn,false);

				if (!CheckTableExists(entityName))
				{
					CreateTable(1, 0);
				}

				GetTableSchema(entityName);
			}
		}

		/// <summary>
		/// Only executed if stored procedures need to be replaced in a datase.
		/// </summary>
		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn,false);
			this.FillRoutinesTable(true);
		}

		private void CreateTable(int majorVersion, int minorVersion)
		{
			// ANSI_NULLS and QUOTED_IDENTIFIER are set in the same batch before CREATE TABLE, so
			// the table is created under those settings; every column is NOT NULL.
			string queryText =
			@"
				SET ANSI_NULLS ON
				SET QUOTED_IDENTIFIER ON
				CREATE TABLE [dbo].[WeatherInfo](
					[idx] [int] IDENTITY(1,1) NOT NULL,
					[TimeStamp] DateTime NOT NULL,
					[City] [nvarchar](100) NOT NULL,
					[State] [nvarchar](2) NOT NULL,
					[Zip] [nvarchar](10) NOT NULL,
					[Weather] [nvarchar](250) NOT NULL,
				 CONSTRAINT [PK_WeatherInfo] PRIMARY KEY CLUSTERED 
				(
					[idx] ASC
				)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
				) ON [PRIMARY]
				";

			this.ExecuteNonQuery(queryText, "CreateTable");
			SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
		}
	}
}
