/*
 * Installs the SetReactInfoForEvent stored procedure, which inserts or updates one event's
 * ReactData row, returns that row's idx as a result set and logs the change in UpdateInformation,
 * all in one transaction. Execute ignores isPrimary and installs when CheckForUpdate returns false
 * for version 1.5. InstallRoutine sends the batch and then records that version.
 */
using System.Data.SqlClient;
using System.Windows.Forms;
namespace TalmeVel.SQL_Database_Management
{
    /// <summary>
    /// 
    /// *****************************************************************************************
    /// !!!!!STORED PROCEDURE MANAGER!!!!!
    /// *****************************************************************************************
    /// to edit a stored procedure change:
    /// 1) entityName to the new name of the stored procedure
    /// 2) the minor or major version number
    /// 3) the routine->SQLtext method's sql text
    /// 
    /// </summary>
    class spSetReactInfoForEvent : SqlDbMgmt
    {
        private string entityName = "SetReactInfoForEvent";
        private string entityType = "Procedure";

        public spSetReactInfoForEvent()
        {

        }

        /// <summary>
        /// Every caller, primary or not, can trigger installation.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
            if (!CheckForUpdate(entityType, entityName, 1, 5))
            {
                InstallRoutine(1, 5);
            }
        }
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            // The returned string is prefixed to Procedure [dbo].[SetReactInfoForEvent] to open
            // the batch.
            string genMeth = GetGenerateMethod(entityType, entityName);

            // An @idx below 1 means find or create: the existing row for @EventIdx is looked up
            // first, so @idx 0 with an existing row 7 becomes an update of row 7 that returns 7.
            // With no such row, a new row is inserted and its idx is read back by eventIdx, so
            // several rows for one event would return several rows. A NULL @idx fails both < 1
            // tests, takes the update branch, matches nothing and returns NULL.
            string sqlText = genMeth + " " + entityType + " [dbo].[" + entityName + @"]
					@idx as int,
					@EventIdx as int,
					@needsReview as bit,
					@diagnosis as nvarchar(1024),
					@issues as nvarchar(1024),
					@acceptance as int,
					@subType as nvarchar(200),
					@ptType as int,
					@recPhysician as nvarchar(200),
					@recUnit as nvarchar(200),
					@refFacility as nvarchar(200),
					@refPhysician as nvarchar(200),
					@xportTeam as nvarchar(200),
					@TransportType as int,
					@computer nvarchar(255)
				as
				begin
					begin transaction
					select @diagnosis = LTRIM(RTRIM(@diagnosis))
					select @issues = LTRIM(RTRIM(@issues))
					select @subType = LTRIM(RTRIM(@subType))
					select @recPhysician = LTRIM(RTRIM(@recPhysician))
					select @recUnit = LTRIM(RTRIM(@recUnit))
					select @refFacility = LTRIM(RTRIM(@refFacility))
					select @refPhysician = LTRIM(RTRIM(@refPhysician))
					select @xportTeam = LTRIM(RTRIM(@xportTeam))

					if (@idx < 1)
					begin
						if (exists(select * from ReactData where eventIdx = @EventIdx))
						begin
							select @idx = idx from ReactData where eventIdx = @EventIdx
						end
					end

					if (@idx < 1)
					begin
						insert into ReactData 
							(eventIdx, needsReview, diagnosis, issues, patientAcceptance, 
							ptSubType, ptType, recPhysician, recUnit, refFacility, refPhysician,
							transportTeam, TransportType) 
						values 
							(@EventIdx, @needsReview, @diagnosis, @issues, @acceptance, 
							@subType, @ptType, @recPhysician, @recUnit, @refFacility, @refPhysician,
							@xportTeam, @TransportType)
						select idx from ReactData where eventIdx = @EventIdx
					end
					else
					begin
						update ReactData set
							eventIdx = @EventIdx,
							needsReview = @needsReview,
							diagnosis = @diagnosis,
							issues = @issues,
							patientAcceptance = @acceptance,
							ptSubType = @subType,
							ptType = @ptType,
							recPhysician = @recPhysician,
							recUnit = @recUnit,
							refFacility = @refFacility,
							refPhysician = @refPhysician,
							transportTeam = @xportTeam,
							TransportType = @TransportType
						where idx = @idx
						select @idx as 'idx'
					end

					insert into UpdateInformation(EventID, UpdateType, Computer) values (@eventIdx, 8, @computer)
					commit
				end ";

            this.ExecuteNonQuery(sqlText, "InstallRoutine");

            // Stores 1.5 after the batch has been executed.
            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
