using System;
using System.Collections.Generic;
namespace ServiceContract.drarolia.InputChiZhou.Water.RateInformation
{
    public class RateTreeNode
    {
        public RateTreeNode()
        {
            ChildRateNodes = new List<RateTreeNode>();
            JeIsreadonly = false;
        }

        /// <summary>
        /// 父节点
        /// </summary>
        public string ParentGuid { get; set; }
        /// <summary>
        /// Guid
        /// </summary>
        public string Guid { get; set; }
        /// <summary>
        /// 是否可以增加费率的Checknode项目
        /// </summary>
        public bool Isreadonly { get; set; }
        /// <summary>
        /// 是否可以金额类型调整
        /// </summary>
        public bool JeIsreadonly { get; set; }
        /// <summary>
        /// 费用名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 子费率
        /// </summary>
        public List<RateTreeNode> ChildRateNodes { get; set; }
        /// <summary>
        /// 费率对应的xml中的Index
        /// </summary>
        public string RateName { get; set; }
        /// <summary>
        /// 最低限价的费率
        /// </summary>
        public string LowestRates { get; set; }
        /// <summary>
        /// 最低限价金额
        /// </summary>
        public string LowestPrice { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
    }



}
