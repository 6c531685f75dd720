/*
 * Builds and searches a list of runs tied to one event across several servers.
 * UpdateLinkedCallInfo clears the caller's list and adds the local run first. When the event
 * number is positive, it asks every other server in SqlDataThread.accessParms for duplicated run
 * rows and adds one entry per row, using that server's position in accessParms as its fdNum.
 * GetEventNumberForFd then looks up the event ID stored for a given fdNum.
 */
using WELRITRO.BL.Data.SqlData;
using System;
using System.Collections.Generic;
using System.Data;

namespace WELRITRO.BL.Data
{
    public class LinkedRunInfo
    {
        public int DispatchLocation { get; private set; }
        public int fdNum { get; private set; }
        public int EventID { get; private set; }
        public string runNumber { get; private set; }
        public DateTime dispatchTime { get; private set; }

        private LinkedRunInfo() { }

        public LinkedRunInfo(int DispatchLocation, int fdNum, int eventIdx, string runNumber, DateTime dispatchTime)
        {
            this.DispatchLocation = DispatchLocation;
            this.fdNum = fdNum;
            this.EventID = eventIdx;
            this.runNumber = runNumber;
            this.dispatchTime = dispatchTime;
        }

        /// <summary>
        /// The list is refilled in place, so every holder of the same reference sees the new
        /// contents; with EventNumber 0 or less it ends with only the local entry.
        /// </summary>
        static public void UpdateLinkedCallInfo(List<LinkedRunInfo> linkedRunInfoList, int DispatchLocation, int fdNum, int EventNumber, string RunNumber, DateTime dispatchTime)
        {
            int idx = 0;
            linkedRunInfoList.Clear();

            linkedRunInfoList.Add(new LinkedRunInfo(DispatchLocation, fdNum, EventNumber, RunNumber, dispatchTime));
            if (EventNumber > 0)
            {
                foreach (ServerAccess svrAccess in SqlDataThread.accessParms)
                {
                    // fdNum is compared with the server's position in accessParms, so the local
                    // server is not queried again. For example, with three servers and fdNum 1,
                    // only servers 0 and 2 are asked.
                    if (idx != fdNum)
                    {
                        using (SqlDataThread sql = new SqlDataThread(svrAccess))
                        {
                            using (DataSet set = sql.GetDuplicatedRunData(fdNum, EventNumber))
                            {
                                if (set != null && set.Tables.Count > 0)
                                {
                                    foreach (DataRow row in set.Tables[0].Rows)
                                    {
                                        DateTime dt = dispatchTime;
                                        DateTime.TryParse(row["DispatchTime"].ToString(), out dt);
                                        // The cast needs the idx column to hold an int, or it
                                        // throws; RunNumber is trimmed of padding.
                                        LinkedRunInfo info = new LinkedRunInfo(DispatchLocation, idx, (int)row["idx"], row["RunNumber"].ToString().Trim(), dt);

                                        linkedRunInfoList.Add(info);
                                    }
                                }
                            }
                        }
                    }
                    idx++;
                }
            }
        }

        /// <summary>
        /// Returns the first match, so the local run wins if fdNum repeats; -1 means no entry for
        /// that fdNum.
        /// </summary>
        static public int GetEventNumberForFd(List<LinkedRunInfo> linkedRunList, int fdNum)
        {
            foreach (LinkedRunInfo info in linkedRunList)
            {
                if (info.fdNum == fdNum)
                {
                    return info.EventID;
                }
            }

            return -1;
        }

        static public List<LinkedRunInfo> GetNewList()
        {
            return new List<LinkedRunInfo>();
        }
    }
}
