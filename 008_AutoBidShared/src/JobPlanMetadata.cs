namespace AutoBidShared
{
    /// <summary>
    /// Root-plan context for a job.
    /// </summary>
    public sealed class JobPlanMetadata
    {
        public string PlanRootId { get; set; }
        public string DependsOnId { get; set; }
        public string GenerationId { get; set; }
        public string BusinessFingerprint { get; set; }
    }
}
