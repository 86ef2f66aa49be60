/*
 * One project row prepared for display: the public string properties hold display text, where
 * ProjectDatabase shows missing values as "-". The internal properties carry parsed times, a
 * source job id and priority numbers; ProjectDatabase fills only UpdatedAtValue among them.
 */
using System;

namespace AutoBidShared
{
    public sealed class ProjectQueueItem
    {
        public string ProjectKey { get; set; }
        public string Status { get; set; }
        public string ProjectName { get; set; }
        public string TransactionCode { get; set; }
        public string CurrentStep { get; set; }
        public string PlannedTask { get; set; }
        public string PlannedTaskTime { get; set; }
        public string ResultAlert { get; set; }
        public string ClarificationStatus { get; set; }
        public string BidOpeningTime { get; set; }
        public string TaskId { get; set; }
        public string UpdatedAt { get; set; }
        public string FilePath { get; set; }
        public string BidgenContent { get; set; }
        internal DateTime UpdatedAtValue { get; set; }
        internal DateTime PlannedTaskTimeValue { get; set; }
        internal string SourceJobId { get; set; }
        internal int BidgenContentPriority { get; set; }
        internal int FilePathPriority { get; set; }
    }
}
