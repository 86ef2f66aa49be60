/*
 * Holds one job's full state as settable properties: identifiers and parent link, the plan fields
 * also carried by JobPlanMetadata, dedupe key, job and source type, payload and result JSON,
 * schedule and lifecycle times, retry counters, lease owner and expiry, and the last error.
 */
using System;

namespace AutoBidShared
{
    public sealed class JobRecord
    {
        public string Id { get; set; }
        public string ProjectId { get; set; }
        public string TaskId { get; set; }
        public string ParentId { get; set; }
        public string PlanRootId { get; set; }
        public string DependsOnId { get; set; }
        public string GenerationId { get; set; }
        public string BusinessFingerprint { get; set; }
        public string DedupeKey { get; set; }
        public string JobType { get; set; }
        public string SourceType { get; set; }
        public string PlannedTask { get; set; }
        public string CurrentStepStatus { get; set; }
        public string PayloadJson { get; set; }
        public string ResultJson { get; set; }
        /// <summary>
        /// These times are non-nullable, so any time never set reads as DateTime.MinValue.
        /// </summary>
        public DateTime ScheduledAt { get; set; }
        public DateTime NextAttemptAt { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime StartedAt { get; set; }
        public DateTime FinishedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public int RetryCount { get; set; }
        public int MaxRetries { get; set; }
        public int ArtifactRetryCount { get; set; }
        public string ArtifactPath { get; set; }
        public string LeaseOwner { get; set; }
        public DateTime LeaseUntil { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
