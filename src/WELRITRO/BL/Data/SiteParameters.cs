using System.Collections.Generic;
using System.Data;
using WELRITRO.BL.Data.SqlData;
using WELRITRO.Common.UtilityDataFunctions;

namespace WELRITRO.BL.Data
{
    /// <summary>
    /// Reads a department's settings from its SiteParameters table through the GetSiteParameters
    /// procedure. A name may hold several rows (a list of addresses, say); each call reads the
    /// table again, so a changed value is seen at once.
    /// </summary>
    public static class SiteParameters
    {
        /// <summary>
        /// The values held for parameterName (compared without regard to case), or a list holding
        /// only defaultValue when the department has none or cannot be read.
        /// </summary>
        public static List<string> GetSiteParameterValue(int fdNum, string parameterName, string defaultValue)
        {
            List<string> values = new List<string>();

            using (SqlDataThread sqlData = new SqlDataThread(SqlDataThread.accessParms[fdNum]))
            {
                DataSet parameters = sqlData.ExecuteDataSet(CommandType.StoredProcedure, "GetSiteParameters", "GetSiteParameterValue");
                if (parameters.HasAnyRows())
                {
                    foreach (DataRow row in parameters.Tables[0].Rows)
                    {
                        if (string.Compare(row["ParmName"].ToString().Trim(), parameterName, true) == 0)
                            values.Add(row["ParmValue"].ToString());
                    }
                }
            }

            if (values.Count == 0)
                values.Add(defaultValue);
            return values;
        }

        public static string GetFDAcronym(int fdNum)
        {
            return GetSiteParameterValue(fdNum, "FDAcronym", "")[0];
        }

        public static string GetFDShortName(int fdNum)
        {
            return GetSiteParameterValue(fdNum, "AgencyShortName", "")[0];
        }

        public static string GetAgencyId(int fdNum)
        {
            return GetSiteParameterValue(fdNum, "AgencyId", "")[0];
        }
    }
}
