/*
 * Installs version 1.0 of GetResponseTypes, a parameterless procedure returning all columns of
 * responseTypes in no guaranteed order. The install runs when CheckForUpdate returns false after
 * Prepare and FillRoutinesTable.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spGetResponseTypes : SqlDbMgmt
    {
        private string entityName = "GetResponseTypes";
        private string entityType = "Procedure";

        #region Constructor

        public spGetResponseTypes()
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
        /// This overload only prepares and fills the routines table; it never reaches
        /// InstallRoutine.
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
            string stProc = stGen + " " + entityType + " [dbo].[" + entityName + "]\r\n" +
                                @"				as
												begin
													select * from responseTypes
												end ";
            // ExecuteNonQuery runs first so that SetVersionInfo records 1.0 only once the script
            // has gone through.
            ExecuteNonQuery(stProc, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
        #endregion
    }
}
