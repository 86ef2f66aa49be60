/*
 * Reports whether an operation was acquired for a company key, job type and source type, plus
 * NextAllowedAt.
 */
using System;

namespace AutoBidShared
{
    public sealed class CompanyOperationStartResult
    {
        public bool Acquired { get; set; }
        public DateTime NextAllowedAt { get; set; }
        public string CompanyKey { get; set; }
        public string JobType { get; set; }
        public string SourceType { get; set; }
    }
}
