/*
 * Resolves call summary records for crew-member reports and keeps each one it builds in a list for
 * the life of the instance. FindMasterCall first scans that list for the row's trimmed fdNum and
 * index. On a miss, LoadNewMasterCall either builds the record straight from the given row, when
 * the row's fdNum equals the caller's, or reads the call's first master row through a
 * SqlDataThread opened with the access parameters keyed by the row's fdNum.
 */
using WELRITRO.BL.Data.SqlData;
using System;
using System.Collections.Generic;
using System.Data;

namespace WELRITRO.BL.Data.Reports
{
    public class MasterCallInfoListCrewMembers
    {
        /// <summary>
        /// Records built so far; lookups scan it in order, so each costs time in proportion to its
        /// size.
        /// </summary>
        List<MasterCallInfoCrewMembers> masterCallInfo;

        public MasterCallInfoListCrewMembers()
        {
            masterCallInfo = new List<MasterCallInfoCrewMembers>();
        }

        /// <summary>
        /// The fdNum argument plays no part in the cache match; it only decides where a missed
        /// record is loaded from. The result is null when the query returns no row.
        /// </summary>
        public MasterCallInfoCrewMembers FindMasterCall(int fdNum, DataRow dr, bool showArchives)
        {
            foreach (MasterCallInfoCrewMembers mci in masterCallInfo)
            {
                if (dr["fdNum"].ToString().Trim() == mci.fdNum)
                {
                    if ((int)dr["index"] == mci.index)
                    {
                        return mci;
                    }
                }
            }
            return LoadNewMasterCall(fdNum, dr, showArchives);
        }

        private MasterCallInfoCrewMembers LoadNewMasterCall(int fdNum, DataRow dr, bool showArchives)
        {

            MasterCallInfoCrewMembers masterCallInfo = null;

            // Example: with fdNum 12, a row fdNum of "7" differs from "12", so the record is read
            // through accessParms[7]; a row fdNum of "12 " trims to "12" and is built from the row
            // itself.
            if (dr["fdNum"].ToString().Trim() != fdNum.ToString())
            {
                int dispatchLocation = int.Parse(dr["fdNum"].ToString());

                using (SqlDataThread sdt = new SqlDataThread(SqlDataThread.accessParms[dispatchLocation]))
                {
                    using (DataSet ds = sdt.GetMasterDataForCall(dr["fdNum"].ToString(), (int)dr["index"], showArchives))
                    {
                        if (ds != null && ds.Tables.Count > 0)
                        {
                            if (ds.Tables[0].Rows.Count > 0)
                            {
                                DataRow drNew = ds.Tables[0].Rows[0];

                                masterCallInfo = new MasterCallInfoCrewMembers(
                                    drNew["fdNum"].ToString().Trim(),
                                    (int)drNew["index"],
                                    drNew["RunNumber"].ToString().Trim(),
                                    drNew["PatientName"].ToString().Trim(),
                                    (DateTime)drNew["ActivityAlarmTime"],
                                    drNew["ActivityAddress"].ToString().Trim(),
                                    drNew["ActivityReason"].ToString().Trim(),
                                    drNew["ActivityType"].ToString().Trim(),
                                    (int)drNew["DispatchLocation"]);
                            }
                        }
                    }
                }
            }
            else
            {
                masterCallInfo = new MasterCallInfoCrewMembers(
                            fdNum.ToString(),
                            (int)dr["index"],
                            dr["RunNumber"].ToString().Trim(),
                            dr["PatientName"].ToString().Trim(),
                            (DateTime)dr["ActivityAlarmTime"],
                            dr["ActivityAddress"].ToString().Trim(),
                            dr["ActivityReason"].ToString().Trim(),
                            dr["ActivityType"].ToString().Trim(),
                            (int)dr["DispatchLocation"]);
            }

            // A null result is not stored, so a later lookup of that call queries again.
            if (masterCallInfo != null)
            {
                this.masterCallInfo.Add(masterCallInfo);
            }

            return masterCallInfo;
        }
    }
}
