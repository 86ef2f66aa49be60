/*
 * Plain data holders with no behaviour: a checkpoint recording a submission's identifiers,
 * artifact hash, state and update time, and a request/result pair for scheduling clarification and
 * sign-in follow-up jobs.
 */
using System;

namespace AutoBidShared
{
    public sealed class ValtatoSubmissionCheckpoint
    {
        public string PlanRootId { get; set; }
        public string GenerationId { get; set; }
        public string BidfinancingId { get; set; }
        public string ProjectCode { get; set; }
        public string ArtifactSha256 { get; set; }
        /// <summary>
        /// State is stored as a bare integer; no values are defined or checked in this type.
        /// </summary>
        public int State { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    public sealed class ValtatoFollowUpScheduleRequest
    {
        public string PlanRootId { get; set; }
        public string GenerationId { get; set; }
        public string BidfinancingId { get; set; }
        public string BusinessFingerprint { get; set; }
        public string ParentJobId { get; set; }
        /// <summary>
        /// Payloads are carried as JSON strings; this type does not parse or validate them.
        /// </summary>
        public string ClarificationPayloadJson { get; set; }
        public string SignInPayloadJson { get; set; }
        public DateTime ClarificationAt { get; set; }
        public DateTime SignInAt { get; set; }
    }

    public sealed class ValtatoFollowUpScheduleResult
    {
        public string ClarificationJobId { get; set; }
        public string SignInJobId { get; set; }
        public DateTime ClarificationAt { get; set; }
        public DateTime SignInAt { get; set; }
        public bool Reused { get; set; }
    }
}
