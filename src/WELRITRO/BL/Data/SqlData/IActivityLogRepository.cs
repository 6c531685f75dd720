/*
 * Declares one method returning activity log records for an fdNum, element count and minimum date.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace WELRITRO.BL.Data.SqlData
{
    public interface IActivityLogRepository
    {
        List<ActivityLogRecord> GetLogs(int fdNum, int elementCount, DateTime minDate);
    }
}
