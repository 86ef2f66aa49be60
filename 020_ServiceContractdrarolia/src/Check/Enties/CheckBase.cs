/*
 * Holds bindable check records and the XML check configuration. CheckBase exposes four string
 * properties whose setters raise PropertyChanged only on a real change. CheckConfig maps a Checks
 * root with one RuleSpecial and one Rule element, each holding repeated CheckItem elements read
 * into ConfgItem objects. Every container builds its lists and children in its constructor, so an
 * element missing from the XML leaves an empty list rather than null.
 */
using System;
using System.Collections.Generic;
using DevExpress.Mvvm;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.Check.Enties
{
    public class CheckBase : ViewModelBase
    {
        private string _code;
        /// <summary>
        /// 编码
        /// </summary>
        public string Code
        {
            get => _code;
            set
            {
                // An equal value returns early, so bound views get no redundant notice. String ==
                // is ordinal and case-sensitive, so changing A to a still notifies.
                if (_code == value) return;
                _code = value;
                RaisePropertyChanged("Code");
            }
        }

        private string _name;

        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                if (_name == value) return;
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        private string _tendValue;

        /// <summary>
        /// 正确属性值
        /// </summary>
        public string TendValue
        {
            get => _tendValue;
            set
            {
                if (_tendValue == value) return;
                _tendValue = value;
                RaisePropertyChanged("TendValue");
            }
        }

        private string _stdValue;

        /// <summary>
        /// 标准属性值
        /// </summary>
        public string StdValue
        {
            get => _stdValue;
            set
            {
                if (_stdValue == value) return;
                _stdValue = value;
                RaisePropertyChanged("StdValue");
            }
        }
    }

    /// <summary>
    /// The root element must be named Checks with an empty namespace for the file to deserialize
    /// into this class.
    /// </summary>
    [Serializable]
    [XmlRootAttribute(Namespace = "", IsNullable = false, ElementName = "Checks")]
    public class CheckConfig
    {
        [XmlElement("RuleSpecial")]
        public CheckRuleSpecial RuleSpecial { get; set; }

        [XmlElement("Rule")]
        public CheckRule Rule { get; set; }

        /// <summary>
        /// XmlSerializer calls this constructor and then sets only the members present in the XML.
        /// When RuleSpecial or Rule is absent, these instances stay, so RuleSpecial.CheckList can
        /// be read without a null check.
        /// </summary>
        public CheckConfig()
        {
            RuleSpecial = new CheckRuleSpecial();
            Rule = new CheckRule();
        }
    }

    [Serializable]
    [XmlRootAttribute("RuleSpecial")]
    public class CheckRuleSpecial
    {
        [XmlElement("CheckItem")]
        public List<ConfgItem> CheckList { get; set; }

        public CheckRuleSpecial()
        {
            CheckList = new List<ConfgItem>();
        }
    }

    [Serializable]
    [XmlRootAttribute("Rule")]
    public class CheckRule
    {
        [XmlElement("CheckItem")]
        public List<ConfgItem> CheckList { get; set; }

        public CheckRule()
        {
            CheckList = new List<ConfgItem>();
        }
    }

    [Serializable]
    [XmlRootAttribute("CheckItem")]
    public class ConfgItem
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("CheckClassName")]
        public string CheckClassName { get; set; }

        [XmlAttribute("MarkCode")]
        public string MarkCode { get; set; }

        [XmlAttribute("Jsjs")]
        public string Jsjs { get; set; }

        [XmlAttribute("Fee")]
        public string Fee { get; set; }

        /// <summary>
        /// Read from an XML attribute as an integer, so a non-numeric attribute value makes
        /// deserialization fail.
        /// </summary>
        [XmlAttribute("DoubleDecimal")]
        public int DoubleDecimal { get; set; }

        [XmlAttribute("DoubleRange")]
        public double DoubleRange { get; set; }

        [XmlAttribute("Descption")]
        public string Descption { get; set; }

        [XmlAttribute("Group")]
        public string Group { get; set; }

        [XmlAttribute("Active")]
        //1-需要检查，0-不需要检查
        public int Active { get; set; }

        [XmlAttribute("IsMust")]
        //1-必检,0-非必检
        public int IsMust { get; set; }
        /// <summary>
        /// 权限编码
        /// </summary>
        [XmlAttribute("PermissionsCode")]
        public string PermissionsCode { get; set; }

        /// <summary>
        /// Attributes missing from a CheckItem element keep these defaults, for example
        /// DoubleDecimal 2 and DoubleRange 0.5. Group and PermissionsCode are not set here, so they
        /// stay null when absent.
        /// </summary>
        public ConfgItem()
        {
            Name = string.Empty;
            CheckClassName = string.Empty;
            MarkCode = string.Empty;
            Jsjs = string.Empty;
            Fee = string.Empty;
            DoubleDecimal = 2;
            DoubleRange = 0.5;
            Descption = string.Empty;
            Active = 1; //默认需要检查
            IsMust = 1; //必检
        }
    }
}
