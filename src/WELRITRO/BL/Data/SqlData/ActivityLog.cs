/*
 * Reads activity log entries from the SQL store picked by an fd number and turns each result row
 * into a read-only ActivityLogRecord. ActivityLogRepository hands each GetLogs call to an
 * IActivityDataStore, which is SqlActivityDataStore unless another store is passed in. That store
 * opens a SqlDataThread for the chosen server, reads the first table of the returned DataSet and
 * maps each row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using WELRITRO.Common;

namespace WELRITRO.BL.Data.SqlData
{
    public class SqlActivityDataStore : IActivityDataStore
    {
        public List<ActivityLogRecord> GetActivityLogData(int fdNum, int elementCount, DateTime minDate)
        {
            var result = new List<ActivityLogRecord>();
            // fdNum picks the connection settings from accessParms, and the thread is disposed
            // when the block ends.
            using (var thread = new SqlDataThread(SqlDataThread.accessParms[fdNum]))
            {
                var ds = thread.GetActivityLogData(elementCount, minDate);
                // A null DataSet or one with no tables gives an empty list, never null.
                if (ds != null && ds.Tables.Count > 0)
                {
                    result = ds.Tables[0].AsEnumerable().Select(dr => new ActivityLogRecord(dr)).ToList();
                }
                ds?.Dispose();
            }
            return result;
        }
    }

    public class ActivityLogRepository : IActivityLogRepository { 

        IActivityDataStore dataStore;
        public ActivityLogRepository()
        {
            this.dataStore = new SqlActivityDataStore();
        }
        /// <summary>
        /// Takes any IActivityDataStore in place of the SQL default.
        /// </summary>
        public ActivityLogRepository(IActivityDataStore dataStore)
        { 
            this.dataStore = dataStore;
        }
        public List<ActivityLogRecord> GetLogs(int fdNum, int elementCount, DateTime minDate)
        {
            return this.dataStore.GetActivityLogData(fdNum, elementCount, minDate);
        }
    }

    public class ActivityLogRecord
    {
        public DateTime timeStamp { get; private set; }
        public string source { get; private set; }
        public string message { get; private set; }
       
        private ActivityLogRecord()
        {
           
        }
        public ActivityLogRecord(DataRow dr)
        {
            // The cast throws if the column holds DBNull or a non-DateTime value.
            this.timeStamp = (DateTime)dr["timestamp"];
            this.source = dr["source"].ToString();
            // The message is trimmed and gets one trailing newline, so "  Disk full " becomes
            // "Disk full" plus a newline. Joined records then read one per line.
            this.message = dr["message"].ToString().Trim() + Environment.NewLine;
        }

        public ActivityLogRecord(DateTime timestamp, string source, string message)
        {
            this.timeStamp = timestamp;
            this.source = source;
            // This applies the same trim-and-newline rule as the row constructor.
            this.message = message.Trim() + Environment.NewLine; 
        }
    }
}
