/*
 * Installs version 1.0 of GetResponseButtons, a parameterless procedure returning all columns of
 * responseButtons. The install runs when CheckForUpdate returns false after Prepare and
 * FillRoutinesTable.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spGetResponseButtons : SqlDbMgmt
    {
        private string entityName = "GetResponseButtons";
        private string entityType = "Procedure";

        #region Constructor

        public spGetResponseButtons()
        {
        }
        #endregion

        #region Execute
        public override void Execute(SqlConnection conn, bool isPrimary)
        {

            Prepare(conn, false);
            FillRoutinesTable(true);

            if (!CheckForUpdate(entityType, entityName, 1, 0))
            {
                InstallRoutine(1, 0);
            }
        }

        /// <summary>
        /// This overload only prepares and fills the routines table, with no version check or
        /// install.
        /// </summary>
        public override void Execute(SqlConnection conn, bool isPrimary, int changeNumber)
        {
            Prepare(conn, false);
            FillRoutinesTable(true);
        }
        #endregion

        #region Private Method to Install Routine
        private void InstallRoutine(int majorVersion, int minorVersion)
        {
            string stGen = GetGenerateMethod(entityType, entityName);
            // There is no ORDER BY, so SQL Server gives no guaranteed row order, and callers
            // needing one must sort themselves.
            string stProc = stGen + " " + entityType + " [dbo].[" + entityName + "]\r\n" +
                                @"				as
												begin
													select * from responseButtons
												end ";
            ExecuteNonQuery(stProc, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
        #endregion
    }
}
