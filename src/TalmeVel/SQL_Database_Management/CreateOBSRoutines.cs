/*
 * Installs a set of SQL Server stored procedures, one SqlDbMgmt subclass per procedure, and every
 * class follows the same path. Execute(conn, isPrimary) calls Prepare with the connection, fills
 * the routines table, then asks CheckForUpdate about the class's major/minor version. When the
 * answer is false, InstallRoutine builds the procedure text, runs it through ExecuteNonQuery and
 * records that version with SetVersionInfo. The three-argument Execute overload only prepares and
 * fills the routines table and never installs anything. The procedures read and write the
 * CommonAddresses, PrePlans, Dispatchers, CrewAssignments, UpdateInformation and Activity tables.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    /// <summary>
    /// Keeps the AddCommonAddress procedure at version 1.0; the procedure trims all eight text
    /// parameters and inserts them as one new CommonAddresses row.
    /// </summary>
    class OBS_spAddCommonAddress : SqlDbMgmt
    {
        /// <summary>
        /// entityName and entityType identify the procedure both in the version checks and in the
        /// generated header, so renaming either changes which version record is read and which
        /// object is created.
        /// </summary>
        string entityName = "AddCommonAddress";
        string entityType = "Procedure";

        public OBS_spAddCommonAddress()
        {
        }

        /// <summary>
        /// The version pair here is what CheckForUpdate compares against and what InstallRoutine
        /// passes on to SetVersionInfo, so both calls see the same numbers.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            int majorVersion = 1;
            int minorVersion = 0;

            // The connection reaches the base class only through Prepare, so it is called before
            // the check and the install.
            Prepare(conn, false);
            FillRoutinesTable(true);

            if (!CheckForUpdate(entityType, entityName, majorVersion, minorVersion))
            {
                InstallRoutine(majorVersion, minorVersion);
            }
        }

        /// <summary>
        /// This overload ignores changeNumber and only prepares and fills the routines table, so it
        /// never creates or alters the procedure.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        /// <summary>
        /// The statement is built as '&lt;verb&gt; Procedure [dbo].[AddCommonAddress]' followed by
        /// the parameter list and body; GetGenerateMethod supplies the verb, so it must be one that
        /// T-SQL accepts before the word Procedure, such as CREATE or ALTER.
        /// </summary>
        void InstallRoutine(int majorVersion, int minorVersion)
        {
            string generateMethod = GetGenerateMethod(entityType, entityName);

            // Each parameter is trimmed on both sides before the insert. idx is not supplied
            // because the table fills it as an identity. Notation is written here, so the table
            // must already have the Notation column that table version 1.1 adds.
            string sql = generateMethod + " " + entityType + " " + "[dbo].[" + entityName + "]" + @"
					@loc as nvarchar(255),
					@address as nvarchar(255),
					@apt as nvarchar(30),
					@city as nvarchar(50),
					@state as nvarchar(2),
					@zip as nvarchar(10),
					@phone as nvarchar(50),
					@notation as nvarchar(255)
				as
				begin
					select @loc = LTRIM(RTRIM(@loc))
					select @address = LTRIM(RTRIM(@address))
					select @apt = LTRIM(RTRIM(@apt))
					select @city = LTRIM(RTRIM(@city))
					select @state = LTRIM(RTRIM(@state))
					select @zip = LTRIM(RTRIM(@zip))
					select @phone = LTRIM(RTRIM(@phone))
					select @notation = LTRIM(RTRIM(@notation))
					insert into CommonAddresses (LocationOrname, StreetAddress, AptSuite, City,State,Zip, Phone, Notation)
						values (@loc, @address, @apt, @city, @state, @zip, @phone, @notation)
				end ";

            ExecuteNonQuery(sql, "InstallRoutine");

            // The version written here is the same pair CheckForUpdate was given, which ties this
            // install to that version.
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }

    /// <summary>
    /// Keeps the CleanUpActivityTables procedure at version 1.0; the procedure calls clearRun once
    /// for each Activity row whose ActivityAddress is null or empty.
    /// </summary>
    class OBSspCleanUpActivityTables : SqlDbMgmt
    {
        string entityName = "CleanUpActivityTables";
        string entityType = "Procedure";

        public OBSspCleanUpActivityTables()
        {
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            int majorVersion = 1;
            int minorVersion = 0;

            Prepare(conn, false);

            FillRoutinesTable(true);

            if (!CheckForUpdate(entityType, entityName, majorVersion, minorVersion))
            {
                InstallRoutine(majorVersion, minorVersion);
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        void InstallRoutine(int majorVersion, int minorVersion)
        {
            string generateMethod = GetGenerateMethod(entityType, entityName);

            // The table variable @r1 numbers the matching Activity idx values from 1 upward
            // through its identity column, and the loop walks @row from 1 to MAX(idx). Example:
            // three matching rows get idx 1, 2 and 3, so clearRun runs three times with their
            // runNum values. With no matching rows MAX returns null, @row < null is not true, and
            // the loop body never runs. Each call is echoed with print before it is made.
            string sql = generateMethod + " " + entityType + " " + "[dbo].[" + entityName + "]" + @"
				as
				begin
					declare @r1 table
					(
						idx integer unique identity,
						runNum integer
					)
					insert into @r1 (runNum) select idx from Activity where ActivityAddress is null or ActivityAddress = ''

					declare @rows integer
					declare @row integer

					select @row = 0
					select @rows = MAX(idx) from @r1
					while (@row < @rows)
					begin
						declare @runNum integer
						select @row = @row + 1
						select @runNum = runNum from @r1 where idx = @row
						print 'exec clearRun @runNum='+convert(varchar, @runNum)
						exec clearRun @runNum
					end
				end
				";

            ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }

    class OBSspDeleteCommonAddress : SqlDbMgmt
    {
        string entityName = "DeleteCommonAddress";
        string entityType = "Procedure";

        public OBSspDeleteCommonAddress()
        {
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            int majorVersion = 1;
            int minorVersion = 0;

            Prepare(conn, false);
            FillRoutinesTable(true);

            if (!CheckForUpdate(entityType, entityName, majorVersion, minorVersion))
            {
                InstallRoutine(majorVersion, minorVersion);
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        void InstallRoutine(int majorVersion, int minorVersion)
        {
            string generateMethod = GetGenerateMethod(entityType, entityName);

            string sql = generateMethod + " " + entityType + " " + "[dbo].[" + entityName + "]" + @"
					@idx as int
				as
				begin
					delete from CommonAddresses where idx = @idx
				end ";

            ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }

    class OBSspDeleteCrewAssignmentEntry : SqlDbMgmt
    {
        string entityName = "DeleteCrewAssignmentEntry";
        string entityType = "Procedure";

        public OBSspDeleteCrewAssignmentEntry()
        {
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            int majorVersion = 1;
            int minorVersion = 2;

            Prepare(conn, false);

            FillRoutinesTable(true);

            if (!CheckForUpdate(entityType, entityName, majorVersion, minorVersion))
            {
                InstallRoutine(majorVersion, minorVersion);
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        void InstallRoutine(int majorVersion, int minorVersion)
        {
            string generateMethod = GetGenerateMethod(entityType, entityName);

            // The first empty name decides how many columns are matched. An empty @crew2 matches
            // on crewMember1 alone and requires members 2 to 4 to be null; an empty @crew3 matches
            // members 1 and 2 and requires 3 and 4 to be null. Example: 'A', 'B', '', '' deletes
            // rows with member1 like 'A', member2 like 'B' and members 3 and 4 null. Names are
            // compared with like, so % or _ act as wildcards. A null @crew2 gives a null len, so
            // that branch is skipped. The log row is inserted whether or not anything was deleted.
            string sql = generateMethod + " " + entityType + " " + "[dbo].[" + entityName + "]" + @"
					@crew1 as nvarchar(100),
					@crew2 as nvarchar(100),
					@crew3 as nvarchar(100),
					@crew4 as nvarchar(100),
					@computer nvarchar(255)
				as
				begin
					select @crew1 = LTRIM(RTRIM(@crew1))
					select @crew2 = LTRIM(RTRIM(@crew2))
					select @crew3 = LTRIM(RTRIM(@crew3))
					select @crew4 = LTRIM(RTRIM(@crew4))

					if (len(@crew2) = 0)
						delete from CrewAssignments where  crewMember1 like @crew1 and crewMember2 is null and crewMember3 is null and crewMember4 is null
					else if (len(@crew3) = 0)
						delete from CrewAssignments where  crewMember1 like @crew1 and crewMember2 like @crew2 and crewMember3 is null and crewMember4 is null
					else if (len(@crew4) = 0)
						delete from CrewAssignments where  crewMember1 like @crew1 and crewMember2 like @crew2 and crewMember3 like @crew3 and crewMember4 is null
					else
						delete from CrewAssignments where  crewMember1 like @crew1 and crewMember2 like @crew2 and crewMember3 like @crew3 and crewMember4 like @crew4

					insert into UpdateInformation(UpdateType, Computer, Description) values (10, @computer, 'Deleted specific crew record')
				end ";

            ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }

    /// <summary>
    /// Keeps GetAddressFromPreplanTable at version 1.0; the procedure returns PrePlans rows,
    /// without the file bytes, matching a trimmed street, city and state by like and the zip by
    /// equality.
    /// </summary>
    class OBSspGetAddressFromPreplanTable : SqlDbMgmt
    {
        string entityName = "GetAddressFromPreplanTable";
        string entityType = "Procedure";

        public OBSspGetAddressFromPreplanTable()
        {
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            int majorVersion = 1;
            int minorVersion = 0;

            Prepare(conn, false);
            FillRoutinesTable(true);

            if (!CheckForUpdate(entityType, entityName, majorVersion, minorVersion))
            {
                InstallRoutine(majorVersion, minorVersion);
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        void InstallRoutine(int majorVersion, int minorVersion)
        {
            string generateMethod = GetGenerateMethod(entityType, entityName);

            // Both sides are right-trimmed before like, so trailing spaces in the stored value or
            // in the parameter do not block a match. This matters for State, which is a
            // space-padded nchar(10) column. Wildcards in the parameters widen the match. A null
            // @zip makes @zip = zip unknown, so no rows come back.
            string sql = generateMethod + " " + entityType + " " + "[dbo].[" + entityName + "]" + @"
					@streetStuff as nvarchar(100),
					@city as nvarchar(50),
					@state as nvarchar(10),
					@zip as int
				as
				begin
					select @streetStuff = LTRIM(RTRIM(@streetStuff))
					select @city = LTRIM(RTRIM(@city))
					select @state = LTRIM(RTRIM(@state))
					select idx, StreetAddress, City, State, Zip, FileName from PrePlans where (rtrim(streetAddress) like rtrim(@streetStuff)) and (rtrim(city) like rtrim(@city)) and (rtrim(state) like rtrim(@State)) and (@zip = zip)
				end ";

            ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }

    /// <summary>
    /// Keeps GetDispatcherByName at version 1.0; the procedure returns every Dispatchers column for
    /// rows whose Dispatcher equals the trimmed name, compared with = rather than like.
    /// </summary>
    class OBSspGetDispatcherByName : SqlDbMgmt
    {
        string entityName = "GetDispatcherByName";
        string entityType = "Procedure";

        public OBSspGetDispatcherByName()
        {
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            int majorVersion = 1;
            int minorVersion = 0;

            Prepare(conn, false);
            FillRoutinesTable(true);

            if (!CheckForUpdate(entityType, entityName, majorVersion, minorVersion))
            {
                InstallRoutine(majorVersion, minorVersion);
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        void InstallRoutine(int majorVersion, int minorVersion)
        {
            string generateMethod = GetGenerateMethod(entityType, entityName);

            string sql = generateMethod + " " + entityType + " " + "[dbo].[" + entityName + "]" + @"
					@dispatchName as nvarchar(50)
				as
				begin
					select @dispatchName = LTRIM(RTRIM(@dispatchName))
					select * from Dispatchers where Dispatcher = @dispatchName
				end ";

            ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }

    /// <summary>
    /// Keeps ReadCommonAddresses at version 1.0; the procedure takes no parameters and returns
    /// every row and column of CommonAddresses.
    /// </summary>
    class OBSspReadCommonAddresses : SqlDbMgmt
    {
        string entityName = "ReadCommonAddresses";
        string entityType = "Procedure";

        public OBSspReadCommonAddresses()
        {
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            int majorVersion = 1;
            int minorVersion = 0;

            Prepare(conn, false);
            FillRoutinesTable(true);

            if (!CheckForUpdate(entityType, entityName, majorVersion, minorVersion))
            {
                InstallRoutine(majorVersion, minorVersion);
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        void InstallRoutine(int majorVersion, int minorVersion)
        {
            string generateMethod = GetGenerateMethod(entityType, entityName);

            string sql = generateMethod + " " + entityType + " " + "[dbo].[" + entityName + "]" + @"
				as
				begin
					select * from CommonAddresses
				end ";

            ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }

    class OBSspReadPrePlan : SqlDbMgmt
    {
        string entityName = "ReadPrePlan";
        string entityType = "Procedure";

        public OBSspReadPrePlan()
        {
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            int majorVersion = 1;
            int minorVersion = 0;

            Prepare(conn, false);
            FillRoutinesTable(true);

            if (!CheckForUpdate(entityType, entityName, majorVersion, minorVersion))
            {
                InstallRoutine(majorVersion, minorVersion);
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        void InstallRoutine(int majorVersion, int minorVersion)
        {
            string generateMethod = GetGenerateMethod(entityType, entityName);

            string sql = generateMethod + " " + entityType + " " + "[dbo].[" + entityName + "]" + @"
					@index as int
				as
				begin
					select preplanFile from PrePlans where idx = @index
				end ";

            ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }

    /// <summary>
    /// Keeps StorePrePlan at version 1.0; the procedure inserts one PrePlans row holding the file
    /// bytes and the file name.
    /// </summary>
    class OBSspStorePrePlan : SqlDbMgmt
    {
        string entityName = "StorePrePlan";
        string entityType = "Procedure";

        public OBSspStorePrePlan()
        {
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            int majorVersion = 1;
            int minorVersion = 0;

            Prepare(conn, false);
            FillRoutinesTable(true);

            if (!CheckForUpdate(entityType, entityName, majorVersion, minorVersion))
            {
                InstallRoutine(majorVersion, minorVersion);
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        void InstallRoutine(int majorVersion, int minorVersion)
        {
            string generateMethod = GetGenerateMethod(entityType, entityName);

            // Street, city, state and file name are trimmed, while the zip and file bytes are
            // stored as given. PrePlans declares StreetAddress, City, State and Zip NOT NULL, so a
            // null in any of them makes the insert fail.
            string sql = generateMethod + " " + entityType + " " + "[dbo].[" + entityName + "]" + @"
					@street as nvarchar(100),
					@city as nvarchar(50),
					@state  as nvarchar(10),
					@zip as int,
					@preplanFile as varbinary(max),
					@safeFileName as nvarchar(255)
				as
				begin
					select @street = LTRIM(RTRIM(@street))
					select @city = LTRIM(RTRIM(@city))
					select @state = LTRIM(RTRIM(@state))
					select @safeFileName = LTRIM(RTRIM(@safeFileName))
					insert into PrePlans (streetaddress, city, state, zip, preplanfile, FileName) values (@street, @city, @state, @zip, @preplanFile, @safeFileName)
				end ";

            ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }

    class OBSspUpdateCommonAddress : SqlDbMgmt
    {
        string entityName = "UpdateCommonAddress";
        string entityType = "Procedure";

        public OBSspUpdateCommonAddress()
        {
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            int majorVersion = 1;
            int minorVersion = 0;

            Prepare(conn, false);
            FillRoutinesTable(true);

            if (!CheckForUpdate(entityType, entityName, majorVersion, minorVersion))
            {
                InstallRoutine(majorVersion, minorVersion);
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        void InstallRoutine(int majorVersion, int minorVersion)
        {
            string generateMethod = GetGenerateMethod(entityType, entityName);

            // The update sets every field, so a caller changing one field must pass the current
            // values of the rest. When no row has @idx, nothing changes and no row is added.
            string sql = generateMethod + " " + entityType + " " + "[dbo].[" + entityName + "]" + @"
					@loc as nvarchar(255),
					@address as nvarchar(255),
					@apt as nvarchar(30),
					@city as nvarchar(50),
					@state as nvarchar(2),
					@zip as nvarchar(10),
					@phone as nvarchar(50),
					@notation as nvarchar(255),
					@idx as int
				as
				begin
					select @loc = LTRIM(RTRIM(@loc))
					select @address = LTRIM(RTRIM(@address))
					select @apt = LTRIM(RTRIM(@apt))
					select @city = LTRIM(RTRIM(@city))
					select @state = LTRIM(RTRIM(@state))
					select @zip = LTRIM(RTRIM(@zip))
					select @phone = LTRIM(RTRIM(@phone))
					select @notation = LTRIM(RTRIM(@notation))
					update CommonAddresses set 
						LocationOrname = @loc,
						StreetAddress = @address,
						AptSuite = @apt,
						City = @city,
						State = @state,
						Zip = @zip,
						Phone = @phone,
						Notation = @notation
					where idx = @idx
				end ";

            ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }

    class OBSspUpdateDispatchers : SqlDbMgmt
    {
        string entityName = "UpdateDispatchers";
        string entityType = "Procedure";

        public OBSspUpdateDispatchers()
        {
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            int majorVersion = 1;
            int minorVersion = 0;

            Prepare(conn, false);
            FillRoutinesTable(true);

            if (!CheckForUpdate(entityType, entityName, majorVersion, minorVersion))
            {
                InstallRoutine(majorVersion, minorVersion);
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);

            FillRoutinesTable(true);
        }

        void InstallRoutine(int majorVersion, int minorVersion)
        {
            string generateMethod = GetGenerateMethod(entityType, entityName);

            // The branches are tried in order. An @idx that exists renames that row. Otherwise a
            // negative @idx is negated and that row is deleted: @idx = -7 gives @deletedIdx = 7
            // and removes row 7. Otherwise, for example with @idx = 0, @Dispatcher is inserted
            // unless a row with that exact name exists, in which case nothing happens. The table's
            // idx comes from IDENTITY(1,1), so a negative @idx is the way to request a delete.
            string sql = generateMethod + " " + entityType + " " + "[dbo].[" + entityName + "]" + @"
					@idx as int,
					@Dispatcher as nvarchar(50)
				as
				BEGIN
					declare @deletedIdx int
					select @deletedIdx = convert(int, @idx) * -1
	
					if (exists(select * from Dispatchers where idx = @idx))
					BEGIN
						update Dispatchers
							set Dispatcher = @Dispatcher
							where
								idx = @idx
					END
					else if @deletedIdx > 0
					begin
						delete from Dispatchers where idx = @deletedIdx
					end
					else if (not exists (select * from Dispatchers where Dispatcher = @Dispatcher))
					BEGIN
						insert into Dispatchers
							(Dispatcher)
							values (@Dispatcher)
		
					END
				END
				 ";

            ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
    }

}
