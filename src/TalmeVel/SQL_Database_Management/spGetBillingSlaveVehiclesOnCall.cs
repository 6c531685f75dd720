/*
 * Installs or alters a stored procedure that returns vehicles on one call whose alias matches an
 * entry in @vehicleList, sorted by VehicleID and then alias. Execute installs version 1.6 only
 * when CheckForUpdate reports it is not current. The change-number overload only prepares and
 * loads the routines table.
 */
using System.Linq;
using System.Data.SqlClient;
using System.Windows.Forms;


namespace TalmeVel.SQL_Database_Management
{
	internal class spGetBillingSlaveVehiclesOnCall : SqlDbMgmt
	{
		string entityName = "GetBillingSlaveVehiclesOnCall";
		string entityType = "Procedure";

		public spGetBillingSlaveVehiclesOnCall()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			this.Prepare(conn, false);

			FillRoutinesTable(true);

			if (!CheckForUpdate(entityType, entityName, 1, 6))
				this.InstallRoutine(1, 6);
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			this.Prepare(conn, false);

			FillRoutinesTable(true);
		}

		void InstallRoutine(int majorVersion, int minorVersion)
		{
			string generateMethod = this.GetGenerateMethod(entityType, entityName);

			// @vehicleList is split by StringListToTable and matched with LIKE on trimmed values,
			// so an entry may carry % or _ wildcards, and an alias matching two entries comes back
			// twice. The HospitalNames join is inner here, so an unknown Hospital index drops the
			// vehicle. No trim pass runs on the results.
			string nonquery = generateMethod + " " + entityType + " [dbo].[" + entityName + @"]
					@callIndex int,
					@vehicleList nvarchar (MAX)
				as
				begin
					declare @callIndices as table
					(
						recIdx integer unique identity,
						VehicleID nvarchar(200),
						alias nvarchar(200),
						HospitalName nvarchar(200)
					)

					insert into @callIndices 
								(VehicleID, alias, HospitalName) 
							select 
								b.VehicleID
								,a.Alias
								,c.HospitalName
							from 
								(((Activity_Vehicle a join Vehicles b on a.VehicleID = b.idx) 
								join HospitalNames c on a.Hospital = c.idx)	
								join StringListToTable(@vehicleList) l on LTRIM(RTRIM(a.alias)) like LTRIM(RTRIM(l.val)))
							where
								(a.Activity = @callIndex) and (a.Hospital != -1)
					insert into @callIndices 
								(VehicleID, alias, HospitalName) 
							select 
								b.VehicleID
								,a.Alias
								,a.HospitalName
							from 
								((Activity_Vehicle a join Vehicles b on a.VehicleID = b.idx) 
								join StringListToTable(@vehicleList) l on LTRIM(RTRIM(a.alias)) like LTRIM(RTRIM(l.val)))
							where
								(a.Activity = @callIndex) and (a.Hospital = -1)
					select 
						VehicleID, alias, HospitalName
						from @callIndices order by VehicleID, alias
				end
				 ";
			ExecuteNonQuery(nonquery, "InstallRoutine");
			this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
