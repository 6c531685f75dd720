/*
 * Installs, on the primary connection only, a stored procedure that returns all CannedMessages
 * rows sorted by MessageName. For a non-primary connection Execute does nothing. Otherwise it
 * prepares the connection, loads the routine list and installs version 1.0 when CheckForUpdate
 * returns false.
 */
using System.Linq;
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spGetCannedMessages : SqlDbMgmt
    {
        #region Internal Usage
        private string entityName = "GetCannedMessages";
        private string entityType = "Procedure";
        #endregion
        #region Public Methods
        public spGetCannedMessages()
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
        /// Prepares and loads the routine list whatever isPrimary is, and never installs.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }
        #endregion
        #region Private Methods
        #region Create/Update routine(s)
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            // create the entity
            string generateMethod = GetGenerateMethod(entityType, entityName);
            // GetGenerateMethod supplies the statement's leading word. The procedure takes no
            // parameters, and SetVersionInfo runs only after the script has been executed.
            string createRoutine = generateMethod + " " +  entityType + " [dbo].[" + entityName + "]\r\n" +
            @"				as
				begin
					select * from CannedMessages order by MessageName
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
