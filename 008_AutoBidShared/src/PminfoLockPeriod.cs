/*
 * Holds one lock-period record: its area name and end time.
 */
using System;

namespace AutoBidShared
{
    public sealed class PminfoLockPeriod
    {
        /// <summary>地区名称。</summary>
        public string AreaName;

        /// <summary>有效期截止时间。</summary>
        public DateTime EndTime;
    }
}
