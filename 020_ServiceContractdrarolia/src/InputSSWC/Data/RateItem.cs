using System;

namespace ServiceContract.drarolia.InputSSWC.Data
{
    /// <summary>
    /// 展示费率的一项（元素 RateIncluded）
    /// </summary>
    [Serializable]
    public class RateItem
    {
    }
}
