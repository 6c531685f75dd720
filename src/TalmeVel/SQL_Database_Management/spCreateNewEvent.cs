using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    /// <summary>
    /// Installs the CreateNewEvent procedure, which inserts an incident, its first comment and a
    /// yearly run number, and logs the creation.
    /// </summary>
    class spCreateNewEvent : SqlDbMgmt
    {
        private string entityName = "CreateNewEvent";
        private string entityType = "Procedure";

        public spCreateNewEvent() : base()
        {
        }

        public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
        {
            this.Prepare(conn, false);
            this.FillRoutinesTable(true);

            // Version 5.27 is the target; raising it is what pushes a new body to existing
            // databases.
            if (this.CheckForUpdate(entityType, entityName, 5, 27) == false)
            {
                InstallRoutine(5, 27);
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            this.Prepare(conn, false);
            this.FillRoutinesTable(true);
        }

        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string drop = GetGenerateMethod(entityType, entityName);
            // The new event's id is taken as SCOPE_IDENTITY() after the insert, and leftover comments,
            // patient data and ReactData with that id are cleared first. The run counter restarts
            // at 1 when the calendar year differs from RunNumberYear. The number is prefix +
            // two-digit year + '-' + the counter padded with zeros, cut to RunNumberDigits; for
            // example, prefix AB, 2024, counter 7 and 4 digits give AB24-0007. Padding is five
            // zeros, so more than about five digits plus the counter's length gives no extra
            // zeros. Both output parameters and a result row return the id and number.
            string content = drop + " " + entityType + " [dbo].[" + entityName + @"]
				@runTime DateTime,
				@callType nvarchar(50),
				@locationName nvarchar(255),
				@address nvarchar(200),
				@zip int = NULL,
				@city nvarchar(50) = NULL,
				@state nvarchar(2) = NULL,
				@nature nvarchar(200),
				@comment nvarchar(max),
				@knoxBox nvarchar(200) = NULL,
				@callBack nvarchar(200) = NULL,
				@keyHolder nvarchar(200) = NULL,
				@newsPaper nvarchar(50) = NULL,
				@eLoc nvarchar(255) = '',
				@eAddress nvarchar(255) = '',
				@eCity nvarchar(50) = '',
				@eState nvarchar(2) = '',
				@eZip nvarchar(10) = '',
				@ePhone nvarchar(30) = '',	
				@eventID int output,
				@PageMethod int,
				@computer nvarchar(255),
				@DispatchLocation int,
				@DispatchTime DateTime,
				@rnum nvarchar(50) output
			AS
			BEGIN
				begin transaction
				OPEN SYMMETRIC KEY WelritroSymetricKey DECRYPTION BY CERTIFICATE WELRITROCert;

				DECLARE @actType int
				-- SELECT @actType = [dbo].GetActivityType(@callType)
				SELECT @actType = idx from ActivityTypes where Abbr like @callType

				insert into Activity (ActivityType, LocationName, ActivityAddress, ActivityZip, ActivityCity, ActivityState, ActivityReason, ActivityAlarmTime, KnoxBoxLoc, CallbackNum, KeyHolder, newsPaperDesc, notificationMethod, eLoc, eAddress, eCity, eState, eZip, ePhone, PageMethod, DispatchLocation, DispatchTime)
					values ( @actType, @locationName, @address, @zip, @city, @state, @nature, @runTime, @knoxBox, @callBack, @keyHolder, @newsPaper, '', @eLoc, @eAddress, @eCity, @eState, @eZip, @ePhone, @PageMethod, @DispatchLocation, @DispatchTime)
				select @eventID = SCOPE_IDENTITY()

				delete from Activity_DispatcherComments where ActivityID = @eventID
				insert into Activity_DispatcherComments (ActivityID, Comment) values (@eventID, @comment)

				DELETE FROM PatientInfo WHERE ActivityIdx = @eventID
				DELETE FROM ReactData WHERE EventIdx = @eventID

				DECLARE @runNum nvarchar(50)
				DECLARE @year int
				DECLARE @maxRunNum int
	
				SELECT @year = year(getdate())
				SELECT @year = @year % 100
	
				DECLARE @prefix nvarchar(10)
				SELECT @prefix = parmValue from SiteParameters where parmName like 'FDAcronym'
	
				DECLARE @runNumberYear int
				SELECT @runNumberYear = ParmValue from SiteParameters where ParmName like 'RunNumberYear'
				DECLARE @currentYear int
				SELECT @currentYear = YEAR(getdate())
				if (@currentYear = @runNumberYear)
				begin
					SELECT @maxRunNum = convert(int, parmValue) + 1 from SiteParameters where parmName like 'HighestRunNumberThisYear'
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
	
				DECLARE @runNumberDigits integer
				SELECT @runNumberDigits = convert(int, parmValue) from SiteParameters where parmName like 'RunNumberDigits'

				SELECT @runNum = @prefix + convert(nvarchar, @year) + '-' + RIGHT(@maxNumString, @runNumberDigits)

				UPDATE Activity set RunNumber = @runNum where idx = @eventID	
				select @rnum = @runNum
				select @eventID as 'EventID', @runNum as 'RunNumber'
	
				CLOSE SYMMETRIC KEY WelritroSymetricKey;

				insert into UpdateInformation(EventID, UpdateType, Computer, Description) values (@eventID, 1, @computer, 'Created new incident: ' + @runNum)
				commit
			END
			 ";

            this.ExecuteNonQuery(content, "InstallRoutine");
            this.SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }
}
