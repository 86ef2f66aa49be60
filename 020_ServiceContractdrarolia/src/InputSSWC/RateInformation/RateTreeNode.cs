/*
 * Describes one node of a rate tree: names, a guid link to its parent, editability flags, a list
 * of child nodes and optional check items. The two lowest-limit properties turn null or empty
 * input into "0", so their values are never blank after assignment; before any assignment they
 * hold an empty string. BoxListItem is the XML-attributed item type held in Checklist.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.InputSSWC.RateInformation
{
    public class RateTreeNode
    {

        public RateTreeNode()
        {
            // Children start as an empty list; Checklist is not initialised here and stays null
            // until assigned.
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
        public int SelectCheckIndex { get; set; }
        public bool CheckItem { get; set; }
        public List<BoxListItem> Checklist { get; set; }
        /// <summary>
        /// 是否可以更改金额
        /// </summary>
        public bool JeIsreadonly { get; set; }
        /// <summary>
        /// 是否可以编辑
        /// </summary>
        public bool IsEnabled { get; set; }
        /// <summary>
        /// 是否包含
        /// </summary>
        public bool Inset { get; set; }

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

        private string _lowestRates = "";
        /// <summary>
        /// 最低限价的费率
        /// </summary>
        public string LowestRates
        {
            get
            {
                return _lowestRates;
            }
            set
            {
                // For example, assigning null or "" stores "0", while "3.5" is kept unchanged;
                // whitespace-only text is not empty and is stored as given.
                if (string.IsNullOrEmpty(value))
                {
                    _lowestRates = "0";
                }
                else {
                    _lowestRates = value;
                }
            }
        }

        private string _lowestPrice="";
        /// <summary>
        /// 最低限价金额
        /// </summary>
        public string LowestPrice { get {
                return _lowestPrice;
            }
            set {
                // Same rule as LowestRates: null or empty becomes "0", and anything else is stored
                // as given.
                if (string.IsNullOrEmpty(value))
                {
                    _lowestPrice = "0";
                }
                else
                {
                    _lowestPrice = value;
                }
            }
        }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
    }

    [Serializable]
    [XmlRoot("BoxListItem")]
    public class BoxListItem
    {
        [XmlAttribute("CheckId")]
        public int CheckId { get; set; }
        [XmlAttribute("CheckName")]
        public string CheckName { get; set; }
        /// <summary>
        /// FeeName is read and written under the XML attribute name CheckIndex, not FeeName.
        /// </summary>
        [XmlAttribute("CheckIndex")]
        public string FeeName { get; set; }
    }
}
