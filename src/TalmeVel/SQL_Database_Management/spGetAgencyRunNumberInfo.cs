/*
 * Installs GetAgencyRunNumberInfo at version 1.1, which looks up the run number, idx, agency run
 * number and dispatch time of Activity rows tied to an event of a given catalog.
 */
using System.Data.SqlClient;
using System.Linq;

namespace TalmeVel.SQL_Database_Management
{
	#region spGetAgencyRunNumberInfo
	class spGetAgencyRunNumberInfo : SqlDbMgmt
	{
		string entityName = "GetAgencyRunNumberInfo";
		string entityType = "Procedure";

		public spGetAgencyRunNumberInfo() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			if (!CheckForUpdate(this.entityType, this.entityName, 1, 1))
			{
				InstallRoutine(1, 1);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		void InstallRoutine(int majorVersion, int minorVersion)
		{
			string generateMethod = GetGenerateMethod(this.entityType, this.entityName);
			// The integer @fdNum is turned into text so it can be compared with masterCatalog: 12
			// becomes '12', and since a converted integer holds no wildcard characters the LIKE
			// acts as a match on that text, combined with masterIdx equal to @eventID.
			string createRoutine =
				generateMethod + @" " + this.entityType + @" [dbo].[" + this.entityName + @"]
					@fdNum as int,
					@eventID as int
				as
				begin
					declare @catalog nvarchar(10)
					select @catalog = convert(nvarchar(10), @fdNum)

					select runNumber, idx, agencyRunNumber, DispatchTime from Activity where masterCatalog like LTRIM(RTRIM(@catalog)) and masterIdx = @eventID
				end ";

			ExecuteNonQuery(createRoutine, "InstallRoutine");
			SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
		}
	}
	#endregion spGetAgencyRunNumberInfo
}
