/*
 * Installs version 1.0 of GetReactPatientSubType, a parameterless procedure returning every column
 * of ReactPatientSubType ordered by ptSubType. The install runs only when CheckForUpdate returns
 * false after Prepare and FillRoutinesTable.
 */
using System.Data.SqlClient;

namespace TalmeVel.SQL_Database_Management
{
    class spGetReactPatientSubType : SqlDbMgmt
    {
        private string entityName = "GetReactPatientSubType";
        private string entityType = "Procedure";

        #region Constructor

        public spGetReactPatientSubType()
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
        /// This overload only prepares and fills the routines table. It never checks or installs
        /// the procedure, and changeNumber is not read.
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
													select * from ReactPatientSubType order by ptSubType
												end ";
            // The version is recorded only after the script has executed.
            ExecuteNonQuery(stProc, "InstallRoutine");
            SetVersionInfo(entityType, entityName, majorVersion, minorVersion);
        }
        #endregion
    }
}
