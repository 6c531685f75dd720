using System;
using System.Collections.Generic;
using System.Linq;

namespace WELRITRO.BL.Data.SqlData
{
    /// <summary>
    /// Returns a department's most recent activity log entries on or after minDate, capped at
    /// elementCount rows.
    /// </summary>
    public interface IActivityDataStore
    {
        /// <summary>
        /// This method will get the data for the activity log based on the parameters
        /// </summary>
        /// <param name="fdNum">What CADNum you are pulling the activity from</param>
        /// <param name="elementCount">How many row records you want pulled</param>
        /// <param name="minDate">What is the minimum date you want pulled at from</param>
        List<ActivityLogRecord> GetActivityLogData(int fdNum, int elementCount, DateTime minDate);
    }
}
