using System;

namespace ServiceContract.drarolia.BidTbzc
{
    /// <summary>
    /// 流程活动
    /// </summary>
    [Serializable]
    public class Activity
    {
    }

    /// <summary>
    /// 活动关联
    /// </summary>
    [Serializable]
    public class AssociateData
    {
    }
}
