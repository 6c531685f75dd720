/*
 * Installs version 1.0 of GetRespondingAgencies, which returns idx, agencyType, agencyName and
 * agencyPhone from ResponseAgencies ordered by idx. The install runs only when CheckForUpdate
 * returns false after Prepare and FillRoutinesTable.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spGetRespondingAgencies : SqlDbMgmt
    {
        private string entityName = "GetRespondingAgencies";
        private string entityType = "Procedure";

        #region Constructor

        public spGetRespondingAgencies()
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
        /// Unlike the two-argument overload, this one never checks or installs; changeNumber and
        /// isPrimary are unused.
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
            // The four columns are listed explicitly, so columns added to ResponseAgencies do not
            // appear in the result unless this text and the version numbers change.
            string stProc = stGen + " " + entityType + " [dbo].[" + entityName + "]\r\n" +
                                @"				as
												begin
													select idx, agencyType, agencyName, agencyPhone from ResponseAgencies order by idx
												end ";
            ExecuteNonQuery(stProc, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
        #endregion
    }
}
