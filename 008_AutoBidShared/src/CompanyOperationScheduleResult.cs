/*
 * Returns a scheduled job's id with its requested and scheduled times.
 */
using System;

namespace AutoBidShared
{
    public sealed class CompanyOperationScheduleResult
    {
        public string JobId { get; set; }
        public DateTime RequestedAt { get; set; }
        public DateTime ScheduledAt { get; set; }
    }
}
