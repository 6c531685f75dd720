/*
 * Installs, on the primary connection only, a stored procedure that lists each distinct City in
 * ZipCodes whose LocationType matches 'Primary' and whose InRange is 1, sorted by city. Execute
 * skips non-primary connections and installs version 1.0 when CheckForUpdate returns false.
 */
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spGetCitiesInRange : SqlDbMgmt
    {
        #region Internal Usage
        private string entityName = "GetCitiesInRange";
        private string entityType = "Procedure";
        #endregion
        #region Public Methods
        public spGetCitiesInRange()
        {
        }

        public override void Execute(SqlConnection conn, bool isPrimary)
        {
            if (isPrimary)
            {
                Prepare(conn, false);
                FillRoutinesTable(true);
                if (!CheckForUpdate(entityType, entityName, 1, 0))
                {
                    InstallRoutine(1, 0);
                }
            }
        }
        /// <summary>
        /// Unlike the other overload, this one calls neither Prepare nor FillRoutinesTable, so the
        /// call has no effect.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
        }
        #endregion
        #region Private Methods
        #region Create/Update routine(s)
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            // create the entity
            string generateMethod = GetGenerateMethod(entityType, entityName);
            // 'Primary' holds no wildcard characters, so LIKE acts as a plain text match under the
            // column's collation. Distinct leaves one row per city name.
            string createRoutine = generateMethod + " " +  entityType + " [dbo].[" + entityName + "]\r\n" +
            @"				as
				begin
					select distinct(City) from ZipCodes where LocationType like 'Primary' and InRange = 1 order by City
				end ";
            // run the creation script to install the entity
            ExecuteNonQuery(createRoutine, "InstallRoutine");
            // update the database to reflect the change
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
        #endregion
        #endregion
    }
}
