/*
 * Installs the UpdateSearchFilters stored procedure, which deletes, updates or inserts a saved
 * filter in ReportSearchFilters. Execute acts only when isPrimary is true; it then prepares, fills
 * the routines table and installs version 1.1 when CheckForUpdate returns false. The change-number
 * overload only prepares.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spUpdateSearchFilters : SqlDbMgmt
    {
        private string entityName = "UpdateSearchFilters";
        private string entityType = "Procedure";

        public spUpdateSearchFilters() { }

        public override void Execute(SqlConnection conn, Boolean isPrimary)
        {
            if (isPrimary)
            {
                Prepare(conn, false);
                FillRoutinesTable(true);
                if (!CheckForUpdate(entityType, entityName, 1, 1))
                {
                    InstallRoutine(1, 1);
                }
            }
        }

        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }

        void InstallRoutine(int majorVersion, int minorVersion)
        {
            string genMthd = GetGenerateMethod(entityType, entityName);
            // A negative @idx is checked first and deletes row -@idx, so idx -7 removes row 7
            // without looking at the names. Otherwise @idx is not used at all, and rows are found
            // by Form and Name with LIKE, so wildcard characters in @formName or @filterName can
            // match and update several filters. Creator is written only on insert, and an update
            // leaves it unchanged.
            string sql = genMthd + " " + entityType + " [dbo].[" + entityName + @"]
					@idx int,
					@formName nvarchar (200),
					@filterName nvarchar(200),
					@g1Like nvarchar(1000),
					@g1NotLike nvarchar(1000),
					@g2Like nvarchar(1000),
					@g2NotLike nvarchar(1000),
					@g3Like nvarchar(1000),
					@g3NotLike nvarchar(1000),
					@creator nvarchar(200)
				as
				begin
					begin transaction
					if (@idx < 0)
						begin
							delete from ReportSearchFilters where idx = -@idx
						end
					else if (exists(select * from ReportSearchFilters where Form like @formName and Name like @filterName))
						begin
							update ReportSearchFilters
								set G1Like = @g1Like,
									G1NotLike = @g1NotLike,
									G2Like = @g2Like,
									G2NotLike = @g2NotLike,
									G3Like = @g3Like,
									G3NotLike = @g3NotLike
							where Form like @formName and Name like @filterName
						end
					else
						begin
							insert into ReportSearchFilters(Form, Name, G1Like, G1NotLike, G2Like, G2NotLike, G3Like, G3NotLike, Creator)
								VALUES (@formName, @filterName, @g1Like, @g1NotLike, @g2Like, @g2NotLike, @g3Like, @g3NotLike, @creator)
						end
					commit
				end
				 ";
            ExecuteNonQuery(sql, "InstallRoutine");

            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }

    }
}
