/*
 * Installs or alters a stored procedure that lists the vehicles attached to one call with each
 * vehicle's hospital name, trimmed and sorted by VehicleID and then alias. Execute installs
 * version 1.4 only when CheckForUpdate reports it is not current. The change-number overload
 * prepares the connection and loads the routines table but installs nothing.
 */
using System.Linq;
using System.Data.SqlClient;
using System.Windows.Forms;


namespace TalmeVel.SQL_Database_Management
{
	internal class spGetBillingMasterVehiclesOnCall : SqlDbMgmt
	{
		string entityName = "GetBillingMasterVehiclesOnCall";
		string entityType = "Procedure";

		public spGetBillingMasterVehiclesOnCall()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			this.Prepare(conn, false);

			FillRoutinesTable(true);

			if (!CheckForUpdate(entityType, entityName, 1, 4))
				this.InstallRoutine(1, 4);
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			this.Prepare(conn, false);

			FillRoutinesTable(true);
		}

		void InstallRoutine(int majorVersion, int minorVersion)
		{
			string generateMethod = this.GetGenerateMethod(entityType, entityName);

			// The two inserts split on Hospital. Rows with Hospital != -1 look the name up in
			// HospitalNames through a left join, giving null when no row matches. Rows with
			// Hospital = -1 take a.HospitalName directly. A row whose Hospital is null satisfies
			// neither comparison and is left out.
			string nonquery = generateMethod + " " + entityType + " [dbo].[" + entityName + @"]
					@callIndex as int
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
								b.VehicleID, 
								a.Alias, 
								c.HospitalName
							from 
								((Activity_Vehicle a join Vehicles b on a.VehicleID = b.idx) left outer join HospitalNames c on a.Hospital = c.idx)
							where
								(a.Activity = @callIndex) /*and (SUBSTRING(b.VehicleID, 1, 1) != '#') */ and (a.Hospital != -1)

					insert into @callIndices 
								(VehicleID, alias, HospitalName) 
							select 
								b.VehicleID, 
								a.Alias, 
								a.HospitalName
							from 
								(Activity_Vehicle a join Vehicles b on a.VehicleID = b.idx)
							where
								(a.Activity = @callIndex) /*and (SUBSTRING(b.VehicleID, 1, 1) != '#') */ and (a.Hospital = -1)

					declare @ctr integer
					declare @max integer
					if (exists(select * from @callIndices))
					begin
						select @max = MAX(recIdx) from @callIndices
						select @ctr = 0;
						while (@ctr < @max)
						begin
							select @ctr = @ctr + 1
							update @callIndices
							set
								VehicleID = LTRIM(RTRIM(VehicleID)),
								alias = LTRIM(RTRIM(alias)),
								HospitalName = LTRIM(RTRIM(HospitalName))
							where
								recIdx = @ctr
						end
					end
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
