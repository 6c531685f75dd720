/*
 * Records and queries access-log entries. A caller builds a read-only entry with the public
 * constructor and calls LogAccess, which passes every field to the LogHipaaAccess stored
 * procedure. ReadHipaaAccess passes a search string to the ReadHipaaAccess procedure and returns
 * the resulting DataSet. Both open a SqlDataThread on the first entry of SqlDataThread.accessParms
 * and dispose it when the call ends.
 */
using System;
using System.Data;
using WELRITRO.BL.Data.SqlData;

namespace WELRITRO.BL.Data
{
    public class HipaaAccess
    {
        public DateTime accessTime { get; private set; }
        public String computer { get; private set; }
        public String user { get; private set; }
        public String access { get; private set; }
        public String recordTitle { get; private set; }
        public String runNumber { get; private set; }
        public int eventID { get; private set; }

        /// <summary>
        /// The private constructor and private setters mean an entry is only created through the
        /// full constructor and cannot change afterwards.
        /// </summary>
        private HipaaAccess() { }
        public HipaaAccess(DateTime accessTime, String computer, String user, String access, String recordTitle, String runNumber, int eventID)
        {
            this.accessTime = accessTime;
            this.computer = computer;
            this.user = user;
            this.access = access;
            this.recordTitle = recordTitle;
            this.runNumber = runNumber;
            this.eventID = eventID;
        }
        public void LogAccess()
        {
            // The using block disposes the SqlDataThread even if building or running the command
            // throws.
            using (SqlDataThread sql = new SqlDataThread(SqlDataThread.accessParms[0]))
            {
                string sqlCmd = "LogHipaaAccess";
                System.Data.Common.DbCommand cmd = sql.sa.sqlDB.GetStoredProcCommand(sqlCmd);
                // Parameter names must match the procedure's own, so accessTime is sent under the
                // name recordTime.
                sql.sa.sqlDB.AddInParameter(cmd, "recordTime", DbType.DateTime, accessTime);
                sql.sa.sqlDB.AddInParameter(cmd, "computer", DbType.String, computer);
                sql.sa.sqlDB.AddInParameter(cmd, "user", DbType.String, user);
                sql.sa.sqlDB.AddInParameter(cmd, "access", DbType.String, access);
                sql.sa.sqlDB.AddInParameter(cmd, "recordTitle", DbType.String, recordTitle);
                sql.sa.sqlDB.AddInParameter(cmd, "runNumber", DbType.String, runNumber);
                sql.sa.sqlDB.AddInParameter(cmd, "eventID", DbType.Int32, eventID);
                sql.ExecuteNonQuery(cmd, "LogHipaaAccess");
            }
        }

        /// <summary>
        /// Static, so no entry is needed; the search text goes unchanged to the procedure, which
        /// decides how it matches.
        /// </summary>
        static public DataSet ReadHipaaAccess(String search)
        {
            using (SqlDataThread sql = new SqlDataThread(SqlDataThread.accessParms[0]))
            {
                string sqlCmd = "ReadHipaaAccess";
                System.Data.Common.DbCommand cmd = sql.sa.sqlDB.GetStoredProcCommand(sqlCmd);
                sql.sa.sqlDB.AddInParameter(cmd, "search", DbType.String, search);
                return sql.ExecuteDataSet(cmd, "ReadHipaaAccess");
            }
        }
    }
}
