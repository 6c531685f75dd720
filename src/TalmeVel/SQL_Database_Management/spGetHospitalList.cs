using System;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management {
	class spGetHospitalList : SqlDbMgmt {

		String entityName = "GetHospitalList";
		String entityType = "Procedure";

		public spGetHospitalList() { }

		public override void Execute(SqlConnection conn, bool isPrimary) {
			Prepare(conn, false);
			FillRoutinesTable(true);

			// lastVersion = 1.2

			if (!CheckForUpdate(entityType, entityName, 1, 2)) {
				InstallRoutine(1, 2);
			}
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber) {
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		private void InstallRoutine(int majorVersion, int minorVersion) {

			String genMethod = GetGenerateMethod(entityType, entityName);

			// The table variable numbers hospitals 1 to n through the identity lclIdx, and the
			// loop visits each number once. 'No Transport' and 'Refusal' are always flagged. Any
			// other hospital is flagged when Activity_Vehicle references its idx: a hospital with
			// 3 such rows gets @used = 3 and AssignedToRun = 1, while one with none gets a count
			// of 0 and stays 0. An empty HospitalNames makes @limit NULL, so the loop never runs
			// and the result is empty.
			String sql = genMethod + " " + entityType + " [dbo].[" + entityName + "]" + @"
				as
				begin
				declare @t1 table
				(
					lclIdx int unique identity,
					idx int,
					HospitalName nvarchar(50),
					Contact nvarchar(100),
					AssignedToRun bit
				)

				insert into @t1 (idx, HospitalName, Contact, AssignedToRun) select a.idx, a.HospitalName, a.Contact, 0 from HospitalNames a order by idx

				declare @ctr int
				declare @limit int

				select @ctr = 0
				select @limit = max(lclIdx) from @t1

				while (@ctr < @limit)
				begin
					select @ctr = @ctr + 1
					declare @searchHospital int
					declare @used int
					declare @HospitalName nvarchar(50)
	
					select @searchHospital = idx from @t1 where lclIdx = @ctr
					select @HospitalName = HospitalName from @t1 where lclIdx = @ctr
					if (@HospitalName like 'No Transport' or @HospitalName like 'Refusal')
					begin
						select @used = 1
					end
					else
					begin
						select @used = count(*) from Activity_Vehicle where Hospital = @searchHospital
					end
	
					if (@used > 0)
						update @t1 set AssignedToRun = 1 where lclIdx = @ctr
				end

				select idx, HospitalName, Contact, AssignedToRun from @t1 order by idx
				end
				 ";

			ExecuteNonQuery(sql);
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
