/*
 * Defines and versions the LinkCallEvent stored procedure, which creates an Activity row for an
 * agency call not yet linked, gives it a yearly run number and logs an UpdateInformation entry.
 * Execute prepares the connection and routine table and installs through InstallRoutine when
 * CheckForUpdate returns false; InstallRoutine records the version after sending the definition.
 * The change-number overload only prepares.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	internal class spLinkCallEvent : SqlDbMgmt
	{
		private string entityName = "LinkCallEvent";
		private string entityType = "Procedure";
		public spLinkCallEvent()
		{
		}

		public override void Execute(SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			// Version 1.18; any lower recorded version causes a reinstall.
			if (!CheckForUpdate(entityType, entityName, 1, 18)) InstallRoutine(1, 18);
		}

		public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string createMethod = GetGenerateMethod(entityType, entityName);

			// Everything runs in one transaction, and a call already linked by MasterCatalog =
			// @fdNum and MasterIdx = @eventNum changes nothing. Otherwise the counter row is read
			// with updlock and holdlock, so a concurrent link waits until this transaction
			// commits. When RunNumberYear differs from the current year, it is replaced and the
			// counter restarts at 1. The run number is the FDAcronym prefix, the two-digit year, a
			// dash and the counter padded to five digits: counter 41 becomes 42, '00000' + '42'
			// gives '0000042', and RIGHT(..., 5) gives '00042'. Counters above 99999 keep only
			// their last five digits.
			string sql = createMethod + " " + entityType + " [dbo].[" + entityName + @"]
				@fdNum int,
				@eventNum int,
				@callTime DateTime,
				@callType nvarchar(50),
				@linkTime DateTime,
				@computer nvarchar(255)
			AS
			BEGIN
				begin transaction
				DECLARE @eventID int

				DECLARE @actType int
				SELECT @actType = idx from ActivityTypes where Abbr like @callType

				if (not exists (select * from activity where masterCatalog = @fdNum and MasterIdx = @eventNum))
				begin
					insert into Activity (ActivityAlarmTime, MasterCatalog, MasterIdx, ActivityType, DispatchTime) values ( @callTime, @fdNum, @eventNum, @actType, @linkTime )
					select @eventID = SCOPE_IDENTITY()
	
					DECLARE @runNum nvarchar(50)
					DECLARE @year int
					DECLARE @maxRunNum int
	
					SELECT @year = year(getdate())
					SELECT @year = @year % 100
	
					DECLARE @prefix nvarchar(50)
					SELECT @prefix = parmValue from SiteParameters where parmName like 'FDAcronym'
	
					DECLARE @runNumberYear int
					SELECT @runNumberYear = ParmValue from SiteParameters where ParmName like 'RunNumberYear'
					DECLARE @currentYear int
					SELECT @currentYear = YEAR(getdate())
					if (@currentYear = @runNumberYear)
					begin
						SELECT @maxRunNum = convert(int, parmValue) + 1 from SiteParameters with (updlock, holdlock) where parmName like 'HighestRunNumberThisYear'
						UPDATE SiteParameters set parmValue = convert(nvarchar, @maxRunNum) where parmName like 'HighestRunNumberThisYear'
					end
					else
					begin
						SELECT @maxRunNum = 1
						UPDATE SiteParameters set parmValue = @currentYear where parmName like 'RunNumberYear'
						UPDATE SiteParameters set parmValue = 1 where parmName like 'HighestRunNumberThisYear'
					end
					DECLARE @maxNumString nvarchar(20)
					SELECT @maxNumString = '00000' + convert(nvarchar, @maxRunNum)
	
					SELECT @runNum = @prefix + convert(nvarchar, @year) + '-' + RIGHT(@maxNumString, 5)

					UPDATE Activity set RunNumber = @runNum where idx = @eventID	
					insert into UpdateInformation(EventID, MasterCatalog, MasterIdx, UpdateType, Computer, Description) values (@eventID, @fdNum, @eventNum, 2, @computer, 'Linking agency created run number ' + @runNum)
				end
				-- else
				-- begin
				-- 	select @eventID = idx from activity where masterCatalog = @fdNum and MasterIdx = @eventNum
				-- 	update activity set ActivityType = @actType where masterCatalog = @fdNum and MasterIdx = @eventNum
				-- 	insert into UpdateInformation(EventID, MasterCatalog, MasterIdx, UpdateType, Computer, Description) values (@eventID, @fdNum, @eventNum, 2, @computer, 'Modified linked agency call type to ' + @callType)
				-- end
				commit
			END
			 ";

			ExecuteNonQuery(sql, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}
}
