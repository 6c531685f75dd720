/*
 * Tracks GetReactInfoForEvent at version 1.5. When CheckForUpdate returns false, InstallRoutine
 * records that version through SetVersionInfo without executing any script.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spGetReactInfoForEvent : SqlDbMgmt
    {
        private string entityName = "GetReactInfoForEvent";
        private string entityType = "Procedure";

        #region Constructor

        public spGetReactInfoForEvent()
        {
        }
        #endregion

        #region Execute
        public override void Execute(SqlConnection conn, bool isPrimary)
        {

            Prepare(conn, false);
            FillRoutinesTable(true);

            if (!CheckForUpdate(entityType, entityName, 1, 5))
            {
                InstallRoutine(1, 5);
            }
        }

        /// <summary>
        /// This overload takes no action, so calls that pass a changeNumber leave this entity
        /// untouched.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
        }
        #endregion

        #region Private Method to Install Routine
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
        #endregion
    }
}
