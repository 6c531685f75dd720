/*
 * Records a software version in the database by running the UpdateLatestSoftwareVersion stored
 * procedure, then stores majV and minV as version info for the VersionUpdater record. Only the
 * parameterless Execute does this; the two-argument overload throws and the three-argument one
 * only prepares and refreshes routines.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace TalmeVel.SQL_Database_Management
{
	class VersionUpdater : SqlDbMgmt
	{
		private string versionNumber;
		private int majV;
		private int minV;
		private SqlConnection updateConnection;
		private string entityName = "VersionUpdater";
		private string entityType = "Record";

		private VersionUpdater() {}

		/// <summary>
		/// conn goes to the base class and is also kept in updateConnection, which the
		/// parameterless Execute uses.
		/// </summary>
		public VersionUpdater(SqlConnection conn, string versionNumber, int majV, int minV) 
			: base(conn)
		{
			this.versionNumber = versionNumber;
			this.majV = majV;
			this.minV = minV;
			this.updateConnection = conn;
        }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			throw new NotSupportedException();
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn,false);
			this.FillRoutinesTable(true);
		}

		public void Execute()
		{
			string queryText = "UpdateLatestSoftwareVersion";

			try
			{
				using (SqlCommand cmd = new SqlCommand(queryText, this.updateConnection))
				{
					cmd.CommandTimeout = 60;
					cmd.Parameters.Add("@VersionNumber", System.Data.SqlDbType.NVarChar, 50);
					cmd.Parameters["@VersionNumber"].Value = versionNumber;

					cmd.CommandType = System.Data.CommandType.StoredProcedure;
					cmd.ExecuteNonQuery();
					
					// Reached only when the procedure succeeds; a SqlException skips it and is
					// logged instead of thrown, so the stored version info stays as it was.
					SetVersionInfo(this.entityType, this.entityName, majV, minV);
				}
			}
			catch (SqlException se)
			{
				WELRITRO.BL.Data.SqlData.ErrorLogs entry = new WELRITRO.BL.Data.SqlData.ErrorLogs(
					DateTime.Now,
					"VersionUpdater",
					se.Message);
				entry.Store();
			}
		}
	}
}
