/*
 * Summarizes a follow-up cancellation for one plan root and generation: matched, cancelled,
 * already-cancelled and unsafe counts, plus job ids per outcome.
 */
using System.Collections.Generic;

namespace AutoBidShared
{
    public sealed class PlanFollowUpCancellationResult
    {
        /// <summary>
        /// The lists start empty and have private setters, so callers add ids without null checks;
        /// the counts are set separately and not derived from the lists.
        /// </summary>
        public PlanFollowUpCancellationResult()
        {
            CancelledJobIds = new List<string>();
            AlreadyCancelledJobIds = new List<string>();
            UnsafeJobIds = new List<string>();
        }

        public string PlanRootId { get; set; }
        public string GenerationId { get; set; }
        public int MatchedCount { get; set; }
        public int CancelledCount { get; set; }
        public int AlreadyCancelledCount { get; set; }
        public int UnsafeCount { get; set; }
        public IList<string> CancelledJobIds { get; private set; }
        public IList<string> AlreadyCancelledJobIds { get; private set; }
        public IList<string> UnsafeJobIds { get; private set; }
    }
}
