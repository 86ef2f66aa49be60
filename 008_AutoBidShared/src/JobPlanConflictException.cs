/*
 * Signals that a scheduled job's stored metadata disagrees with a requested value. The message
 * names only the job id and field; the existing and requested values are kept on read-only
 * properties instead.
 */
using System;

namespace AutoBidShared
{
    public sealed class JobPlanConflictException : InvalidOperationException
    {
        public JobPlanConflictException(
            string jobId,
            string fieldName,
            string existingValue,
            string requestedValue)
            : base("Scheduled job metadata conflict. job_id=" + jobId + ", field=" + fieldName + ".")
        {
            JobId = jobId;
            FieldName = fieldName;
            ExistingValue = existingValue;
            RequestedValue = requestedValue;
        }

        public string JobId { get; private set; }
        public string FieldName { get; private set; }
        public string ExistingValue { get; private set; }
        public string RequestedValue { get; private set; }
    }
}
