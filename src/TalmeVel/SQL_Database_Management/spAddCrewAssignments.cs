/*
 * Installs the AddCrewAssignments stored procedure at version 1.3, but only when Execute is called
 * with isPrimary true; otherwise the first overload does nothing, not even Prepare. The procedure
 * trims up to four crew names and stores them as one CrewAssignments row. It also logs an
 * UpdateInformation entry of type 10 with no EventID.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	class spAddCrewAssignments : SqlDbMgmt
	{
		string entityName = "AddCrewAssignments";
		string entityType = "Procedure";

		public spAddCrewAssignments()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			if (isPrimary)
			{
				Prepare(conn, false);

				FillRoutinesTable(true);
				if (!CheckForUpdate(entityType, entityName, 1, 3))
					InstallRoutine(1, 3);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			// This overload skips the isPrimary test and only prepares and refreshes the routines
			// table.
			Prepare(conn, false);

			FillRoutinesTable(true);
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string routineType = GetGenerateMethod(entityType, entityName);
			// The first of crew2, crew3 and crew4 whose trimmed length is 0 decides how many
			// columns are filled. For example, crew1 'A', crew2 'B' and crew3 '' store only A and
			// B, even if crew4 is set. A NULL name gives a NULL length, which fails the test and
			// falls through to the next branch.
			string cmd = routineType + @" " + entityType + " [dbo].[" + entityName + @"]
					@crew1 as nvarchar(100),
					@crew2 as nvarchar(100),
					@crew3 as nvarchar(100),
					@crew4 as nvarchar(100),
					@computer as nvarchar(255)
				as
				begin
					begin transaction
					select @crew1 = LTRIM(RTRIM(@crew1))
					select @crew2 = LTRIM(RTRIM(@crew2))
					select @crew3 = LTRIM(RTRIM(@crew3))
					select @crew4 = LTRIM(RTRIM(@crew4))

					if (len(@crew2) = 0)
						insert into CrewAssignments(crewMember1) values (@crew1)
					else if (len(@crew3) = 0)
						insert into CrewAssignments(crewMember1, crewMember2) values (@crew1, @crew2)
					else if (len(@crew4) = 0)
						insert into CrewAssignments(crewMember1, crewMember2, crewMember3) values (@crew1, @crew2, @crew3)
					else
						insert into CrewAssignments(crewMember1, crewMember2, crewMember3, crewMember4) values (@crew1, @crew2, @crew3, @crew4)

					insert into UpdateInformation(UpdateType, Computer, Description) values (10, @computer, 'Added crew definition')
					commit
				end ";

			ExecuteNonQuery(cmd, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}

}
