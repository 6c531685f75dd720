/*
 * Installs version 1.13 of a procedure that searches Rolodex and returns matching primary entries,
 * each followed by all of its departments. Primaries are rows whose masterIdx is null or -1;
 * departments point to a primary through masterIdx. Execute acts only when isPrimary is true and
 * installs only when CheckForUpdate returns false, after which InstallRoutine runs the script and
 * records the version. The change-number overload is empty.
 */
using System.Linq;

using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    internal class spRoloDataRead : SqlDbMgmt
    {
        private string entityName = "RoloDataRead";
        private string entityType = "Procedure";

        public spRoloDataRead() { }

        /// <summary>
        /// Non-primary connections skip preparation, checking and installation altogether.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            if (isPrimary)
            {
                Prepare(conn, false);
                FillRoutinesTable(true);
                if (!CheckForUpdate(entityType, entityName, 1, 13))
                {
                    InstallRoutine(1, 13);
                }
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string genMethod = GetGenerateMethod(entityType, entityName);

            // @searchMode picks the matched column: 0 is Name, 1 is speedCode and 2 is
            // facilityType, the last two skipping blank values; any other mode leaves every table
            // empty. A matching primary is collected directly, while a matching department
            // contributes its masterIdx. The first loop adds that masterIdx to @mainIndices unless
            // it is already there, so a department hit brings in its parent. The primaries are
            // then copied in Name order into @sortedIndices, whose identity lclIdx gives the loops
            // a 1-based walk. With no matches, MAX returns null, the while test is not true and
            // the loops never run.
            string s = genMethod + " " + entityType + " [dbo].[" + entityName + "]\n" +
                    @"	@search nvarchar(200),
					@searchMode int
				as
				begin
					set nocount on
		
					declare @t1 table
					(
						lclIdx int unique identity,
						idx int,
						Name nvarchar(100) NOT NULL,
						FacilityNumber nvarchar(100) NOT NULL,
						Department nvarchar(100) NULL,
						AddressLine1 nvarchar(100) NULL,
						City nvarchar(50) NULL,
						State nvarchar(2) NULL,
						Zip nvarchar(10) NULL,
						Phone nvarchar(30) NULL,
						PhExt nvarchar(10) NULL,
						Fax nvarchar(30) NULL,
						FaxExt nvarchar(10) NULL,
						masterIdx int NULL,
						speedCode nvarchar(20) NULL,
						facilityType nvarchar(50) NULL,
						SpecialNotes nvarchar(250) NULL,
						PrePlanFile nvarchar(255) NULL
					)
					declare @t2 table
					(
						lclIdx int unique identity,
						idx int,
						Name nvarchar(100) NOT NULL,
						FacilityNumber nvarchar(100) NOT NULL,
						Department nvarchar(100) NULL,
						AddressLine1 nvarchar(100) NULL,
						City nvarchar(50) NULL,
						State nvarchar(2) NULL,
						Zip nvarchar(10) NULL,
						Phone nvarchar(30) NULL,
						PhExt nvarchar(10) NULL,
						Fax nvarchar(30) NULL,
						FaxExt nvarchar(10) NULL,
						masterIdx int NULL,
						speedCode nvarchar(20) NULL,
						facilityType nvarchar(50) NULL,
						SpecialNotes nvarchar(250) NULL,
						PrePlanFile nvarchar(255) NULL
					)
					declare @mainIndices table
					(
						lclIdx int unique identity,
						idx int,
						Name nvarchar(100)
					)
					declare @subIndices table
					(
						lclIdx int unique identity,
						mainIdx int
					)
		
					-- Load main and subIndices tables based upon search criteria
					if (@searchMode = 0)
					begin
						insert @mainIndices(idx, Name) select idx, Name from Rolodex
							where ((masterIdx is null) or (masterIdx = -1)) and Name like @search
						insert @subIndices(mainIdx) select masterIdx from Rolodex
							where ((masterIdx is not null) and (masterIdx != -1)) and Name like @search
					end
					else if (@searchMode = 1)
					begin
						insert @mainIndices(idx, Name) select idx, Name from Rolodex
							where ((masterIdx is null) or (masterIdx = -1)) and (speedCode like @search) and (LTRIM(RTRIM(speedCode)) != '')
						insert @subIndices(mainIdx) select masterIdx from Rolodex
							where ((masterIdx is not null) and (masterIdx != -1)) and (speedCode like @search) and (LTRIM(RTRIM(speedCode)) != '')
					end
					else if (@searchMode = 2)
					begin
						insert @mainIndices(idx, Name) select idx, Name from Rolodex
							where ((masterIdx is null) or (masterIdx = -1)) and (facilityType like @search) and (LTRIM(RTRIM(facilityType)) != '')
						insert @subIndices(mainIdx) select masterIdx from Rolodex
							where ((masterIdx is not null) and (masterIdx != -1)) and (facilityType like @search) and (LTRIM(RTRIM(facilityType)) != '')
					end
		
					-- From subIndices, load mainIndices with the master record of the subIndex record
					declare @lim integer
					declare @idx integer
					declare @workingMainIdx integer
		
					select @idx = 0
					select @lim = MAX(lclIdx) from @subIndices
					while (@idx < @lim)
					begin
						select @idx = @idx + 1
						select @workingMainIdx = mainIdx from @subIndices where lclIdx = @idx
						if (not exists(select * from @mainIndices where idx = @workingMainIdx))
						begin
							insert @mainIndices(idx, Name) select @workingMainIdx, Name from Rolodex where idx = @workingMainIdx
						end
					end
		
					-- Sort the filled up main indices table
					declare @sortedIndices table
					(
						lclIdx int unique identity,
						idx int,
						Name nvarchar(100)
					)		
					insert into @sortedIndices(idx, Name) select idx, Name from @mainIndices order by Name
		
					-- Populate @t1 now with records referenced in the sorted table
					select @idx = 0
					select @lim = MAX(lclIdx) from @sortedIndices
					while (@idx < @lim)
					begin
						select @idx = @idx + 1
						select @workingMainIdx = idx from @sortedIndices where lclIdx = @idx
			
						insert into @t1 (idx, Name, FacilityNumber, AddressLine1, City, State, Zip, Phone, PhExt, Fax, FaxExt, masterIdx, speedCode, facilityType, specialNotes, PrePlanFile) 
							select idx, Name, FacilityNumber, AddressLine1, City, State, Zip, Phone, PhExt, Fax, FaxExt, -1, speedCode, facilityType, specialNotes, PrePlanFile
							from Rolodex where idx = @workingMainIdx
					end
		
					declare @ctr int
					declare @limit int

					select @ctr = 0
					select @limit = max(lclIdx) from @t1

					while (@ctr < @limit)
					begin
						select @ctr = @ctr + 1
						declare @searchMaster int

						select @searchMaster = idx from @t1 where lclIdx = @ctr

						insert into @t2 (idx, Name, FacilityNumber, AddressLine1, City, State, Zip, Phone, PhExt, Fax, FaxExt, masterIdx, speedCode, facilityType, specialNotes, PrePlanFile) 
							select idx, Name, FacilityNumber, AddressLine1, City, State, Zip, Phone, PhExt, Fax, FaxExt, masterIdx, speedCode, facilityType, specialNotes, PrePlanFile
							from @t1 where lclIdx = @ctr

						-- delete from @t1 where lclIdx = @ctr

						insert into @t2 (idx, Department, Name, FacilityNumber, Phone, PhExt, Fax, FaxExt, masterIdx, speedCode, facilityType, specialNotes) 
							select idx, Department, Name, FacilityNumber, Phone, PhExt, Fax, FaxExt, masterIdx, speedCode, facilityType, specialNotes
							from Rolodex 
							where masterIdx = @searchMaster
							order by Department, Name
					end

					select * from @t2
				end
			 ";

            // SetVersionInfo follows the script run, so the version is recorded only after
            // ExecuteNonQuery returns.
            ExecuteNonQuery(s, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
