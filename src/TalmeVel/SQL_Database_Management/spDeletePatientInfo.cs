/*
 * Installs DeletePatientInfo at version 1.3, which removes one PatientInfo row and, when that row
 * was linked to an event, writes an UpdateInformation record naming the event's run number and the
 * calling computer.
 */
using System.Data.SqlClient;
using System.Linq;

namespace TalmeVel.SQL_Database_Management
{
	#region spDeletePatientInfo
	class spDeletePatientInfo : SqlDbMgmt
	{
		string entityName = "DeletePatientInfo";
		string entityType = "Procedure";

		public spDeletePatientInfo() { }

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			if (!CheckForUpdate(this.entityType, this.entityName, 1, 3))
			{
				InstallRoutine(1, 3);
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
			// The event id is read before the DELETE because the row is gone afterwards; if
			// @ptRecIdx matches no row, or its ActivityIdx is NULL, @eventID stays NULL and no
			// update record is inserted, while the delete still runs inside the same transaction.
			string createRoutine =
				generateMethod + @" " + this.entityType + @" [dbo].[" + this.entityName + @"]
					@ptRecIdx as int,
					@computer nvarchar(255)
				as
				begin
					begin transaction
					declare @eventID int
					select @eventID = ActivityIdx from PatientInfo where idx = @ptRecIdx
					DELETE FROM PatientInfo where idx = @ptRecIdx
					if (@eventID is not null)
					BEGIN
						declare @runNumber nvarchar(50)
						select @runNumber = runNumber from Activity where idx = @eventID
						insert into UpdateInformation(EventID, UpdateType, Computer, Description) values (@eventID, 7, @computer, 'Deleted patient from ' + @runNumber)
					END
					commit
				end ";

			ExecuteNonQuery(createRoutine, "InstallRoutine");
			SetVersionInfo(this.entityType, this.entityName, majorVersion, minorVersion);
		}
	}
	#endregion spDeletePatientInfo
}
