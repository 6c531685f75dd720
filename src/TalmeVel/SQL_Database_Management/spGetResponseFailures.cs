/*
 * Installs version 1.2 of GetResponseFailures, which returns idx, callGroup, callType and
 * callTypeDescriptionText from IncidentFailureCodes. The install happens only on a primary
 * connection when CheckForUpdate returns false.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spGetResponseFailures : SqlDbMgmt
    {
        private string entityName = "GetResponseFailures";
        private string entityType = "Procedure";

        #region Constructor

        public spGetResponseFailures()
        {
        }
        #endregion

        #region Execute
        public override void Execute(SqlConnection conn, bool isPrimary)
        {

            // With isPrimary false, nothing runs at all, not even Prepare, so on such a connection
            // this procedure is never checked or installed.
            if (isPrimary)
            {
                Prepare(conn, false);
                FillRoutinesTable(true);

                if (!CheckForUpdate(entityType, entityName, 1, 2))
                {
                    InstallRoutine(1, 2);
                }
            }
        }

        /// <summary>
        /// This overload ignores isPrimary and only prepares and fills the routines table.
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
													select  idx, callGroup, callType, callTypeDescriptionText
														 from IncidentFailureCodes
												end ";
            ExecuteNonQuery(stProc, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
        #endregion
    }
}
