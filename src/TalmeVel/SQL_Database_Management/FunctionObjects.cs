/*
 * Two classes each install one SQL Server function by building its T-SQL text and running it
 * through the SqlDbMgmt base, then recording a version for it. Each Execute overload calls Prepare
 * and FillRoutinesTable first, then asks CheckForUpdate about a major and minor version before
 * installing. The routine text is prefixed by whatever GetGenerateMethod returns for the entity.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
	/// <summary>
	/// Summary description for GetActivityType.
	/// </summary>
	class fnGetActivityType: TalmeVel.SQL_Database_Management.SqlDbMgmt
	{
        /// <summary>
        /// entityType and entityName are passed together to the base helpers, and entityName also
        /// becomes the object name [dbo].[GetActivityType] in the generated T-SQL.
        /// </summary>
        private string entityName = "GetActivityType";
        private string entityType = "Function";

		public fnGetActivityType() { }

		public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			// CheckForUpdate is asked about version 1.2; a false result installs the routine,
			// which then records 1.2.
			if (!CheckForUpdate(entityType, entityName, 1, 2))
				InstallRoutine(1, 2);
		}

		public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			// Only change number 102 triggers an install here; split as 102 / 100 and 102 % 100 it
			// is version 1.2, matching the arguments below.
			if(changeNumber == 102)
				if (!CheckForUpdate(entityType, entityName, 1, 2))
					InstallRoutine(1, 2);
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string genStr = GetGenerateMethod(entityType, entityName);
			// The function maps a short code to a label, then returns the idx of the ActivityTypes
			// row whose Activity matches that label with LIKE; for 'Trng' it looks up 'Training'.
			// An unlisted code becomes '', and if no row matches, @temp2 keeps its initial NULL
			// and NULL is returned.
			string createStr = genStr + " " + entityType + " [dbo].[" + entityName + @"]
				(
					@ActivityString nvarchar(50)
				)
				RETURNS INT
				AS
				BEGIN
					DECLARE @temp1 nvarchar(50)
					DECLARE @temp2 int
		
					select @temp1 = CASE 
										WHEN @ActivityString = 'Med' then 'Medical'
										WHEN @ActivityString = 'Fire' then 'Fire'
										WHEN @ActivityString = 'Trng' then 'Training'
										WHEN @ActivityString = 'Insp' then 'Inspection'
										WHEN @ActivityString = 'Police' then 'Police'
										WHEN @ActivityString = 'MD REACT' then 'MD REACT'
										ELSE ''
									END
					select @temp2 = idx from ActivityTypes where Activity like @temp1
					return @temp2
				END
				";
			ExecuteNonQuery(createStr, "InstallRoutine");
			// The version is written only after ExecuteNonQuery returns, so the routine text runs
			// before its version entry exists.
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}

	/// <summary>
	/// Summary description for StringListToTable.
	/// </summary>
	class fnStringListToTable : TalmeVel.SQL_Database_Management.SqlDbMgmt
	{
        private string entityName = "StringListToTable";
        private string entityType = "Function";

		public fnStringListToTable() { }

		public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
			// This class installs its routine only from this overload; the change-numbered
			// overload below only prepares and loads the routines table.
			if (!CheckForUpdate(entityType, entityName, 1, 3))
				InstallRoutine(1, 3);
		}

		public override void Execute(System.Data.SqlClient.SqlConnection conn, bool isPrimary, int changeNumber)
		{
			Prepare(conn, false);
			FillRoutinesTable(true);
		}

		private void InstallRoutine(int majorVersion, int minorVersion)
		{
			string genStr = GetGenerateMethod(entityType, entityName);
			// The function splits on commas into one row per item, keeping whitespace and empty
			// items. Trace for 'a,bc': pos 0 gives nextpos 2 and length 2-0-1 = 1, so 'a'; pos 2
			// finds no further comma, so nextpos 0 and length 4+1-2-1 = 2, giving 'bc'; nextpos 0
			// ends the loop. An empty list inserts one empty row.
			string createStr = genStr + " " + entityType + " [dbo].[" + entityName + @"]
				(
					@list nvarchar(MAX)
				)
				RETURNS @tbl TABLE (val nvarchar(20))
				AS
				BEGIN
				   DECLARE @pos        int,
						   @nextpos    int,
						   @valuelen   int

				   SELECT @pos = 0, @nextpos = 1

				   WHILE @nextpos > 0
				   BEGIN
					  SELECT @nextpos = charindex(',', @list, @pos + 1)
					  SELECT @valuelen = CASE WHEN @nextpos > 0
											  THEN @nextpos
											  ELSE len(@list) + 1
										 END - @pos - 1
					  INSERT @tbl (val)
						 VALUES (substring(@list, @pos + 1, @valuelen))
					  SELECT @pos = @nextpos
				   END
				   RETURN
				END
				";
			ExecuteNonQuery(createStr, "InstallRoutine");
			SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
		}
	}

}
