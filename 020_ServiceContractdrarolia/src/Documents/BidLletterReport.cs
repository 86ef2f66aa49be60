using System;

namespace ServiceContract.drarolia.Documents
{
    /// <summary>
    /// 投标函报表（CustomBidLletter 的 Report 元素）
    /// </summary>
    [Serializable]
    public class BidLletterReport
    {
    }
}
