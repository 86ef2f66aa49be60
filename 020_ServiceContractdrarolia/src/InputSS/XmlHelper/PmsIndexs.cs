/*
 * Maps an XML document rooted at PMSIndexs onto classes read by XmlSerializer, through
 * LoadWholeProject. The root holds three groups of Index lists (Zt, Dw, Zy) plus a ZyType list of
 * ZyItem records. Each Index is one row of five string attributes. The constructors create every
 * list and child object up front, so a section missing from the file reads back as empty rather
 * than null.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.InputSS.XmlHelper
{
    /// <summary>
    /// The root element must be named exactly PMSIndexs and be in no namespace, or Deserialize
    /// throws, because XML names are case-sensitive.
    /// </summary>
    [System.Serializable]
    [XmlRoot(Namespace = "", IsNullable = false, ElementName = "PMSIndexs")]
    public class PmsIndexs
    {
        /// <summary>
        /// The element names given on these properties decide which tag each section is read from.
        /// The XmlRoot on each child class applies only when that class is itself the document
        /// root.
        /// </summary>
        [XmlElement("Zt")]
        public ZtVarConfig ZtConfig { get; set; }

        [XmlElement("Dw")]
        public DwVarConfig DwConfig { get; set; }

        [XmlElement("Zy")]
        public ZyVarConfig ZyConfig { get; set; }

        [XmlElement("ZyType")]
        public ZyType TypeConfig { get; set; }

        /// <summary>
        /// Deserialize runs this constructor first and then assigns only the members whose elements
        /// appear, so absent sections keep these empty defaults.
        /// </summary>
        public PmsIndexs()
        {
            ZtConfig = new ZtVarConfig();
            DwConfig = new DwVarConfig();
            ZyConfig = new ZyVarConfig();
            TypeConfig = new ZyType();
        }
    }

    /// <summary>
    /// Holds fourteen Index lists under the Zt element, each wrapped in its own named container
    /// element.
    /// </summary>
    [System.Serializable]
    [XmlRoot("Zt")]
    public class ZtVarConfig
    {
        /// <summary>
        /// XmlArray names the wrapper and XmlArrayItem names each child, so this reads a Head
        /// element that holds Index elements. Index elements placed directly under Zt are ignored.
        /// </summary>
        [XmlArrayItem("Index"), XmlArray("Head")]
        public List<Index> Head { get; set; }

        [XmlArrayItem("Index"), XmlArray("Projectfee")]
        public List<Index> Projectfee { get; set; }

        [XmlArrayItem("Index"), XmlArray("Zb")]
        public List<Index> Zb { get; set; }

        [XmlArrayItem("Index"), XmlArray("Zbdl")]
        public List<Index> Zbdl { get; set; }

        [XmlArrayItem("Index"), XmlArray("Zjzx")]
        public List<Index> Zjzx { get; set; }

        [XmlArrayItem("Index"), XmlArray("Tb")]
        public List<Index> Tb { get; set; }

        [XmlArrayItem("Index"), XmlArray("Info")]
        public List<Index> Info { get; set; }

        [XmlArrayItem("Index"), XmlArray("StdFee")]
        public List<Index> StdFee { get; set; }

        [XmlArrayItem("Index"), XmlArray("Fee")]
        public List<Index> Fee { get; set; }

        [XmlArrayItem("Index"), XmlArray("Org")]
        public List<Index> Org { get; set; }

        [XmlArrayItem("Index"), XmlArray("Oa")]
        public List<Index> Oa { get; set; }

        [XmlArrayItem("Index"), XmlArray("Other")]
        public List<Index> Other { get; set; }

        [XmlArrayItem("Index"), XmlArray("Odd")]
        public List<Index> Odd { get; set; }

        [XmlArrayItem("Index"), XmlArray("Jg")]
        public List<Index> Jg { get; set; }

        public ZtVarConfig()
        {
            Head = new List<Index>();
            Projectfee = new List<Index>();
            Zb = new List<Index>();
            Zbdl = new List<Index>();
            Zjzx = new List<Index>();
            Tb = new List<Index>();
            Info = new List<Index>();
            StdFee = new List<Index>();
            Fee = new List<Index>();
            Org = new List<Index>();
            Oa = new List<Index>();
            Other = new List<Index>();
            Odd = new List<Index>();
            Jg = new List<Index>();
        }
    }

    /// <summary>
    /// Holds one mapping row. All five values are kept as strings, so no type conversion can fail,
    /// and a missing attribute leaves its property null.
    /// </summary>
    [System.Serializable]
    [XmlRoot("Index")]
    public class Index
    {
        [XmlAttribute("ID")]
        public string Id { get; set; }
        [XmlAttribute("ChineseName")]
        public string ChineseName { get; set; }
        [XmlAttribute("PMS2")]
        public string PMS2 { get; set; }
        [XmlAttribute("Dzpb")]
        public string Dzpb { get; set; }
        [XmlAttribute("Area")]
        public string Area { get; set; }
    }

    /// <summary>
    /// Holds five lists under Dw. It has no Org, Zlje or Limited list, so elements with those names
    /// under Dw are ignored.
    /// </summary>
    [System.Serializable]
    [XmlRoot("Dw")]
    public class DwVarConfig
    {
        [XmlArrayItem("Index")]
        [XmlArray("StdFee")]
        public List<Index> StdFeeVarList { get; set; }

        [XmlArrayItem("Index")]
        [XmlArray("Fee")]
        public List<Index> FeeVarList { get; set; }

        [XmlArrayItem("Index")]
        [XmlArray("Other")]
        public List<Index> OtherVarList { get; set; }

        /// <summary>
        /// The element must be spelled RGLimited with exactly this capitalization, which differs
        /// from the property name.
        /// </summary>
        [XmlArrayItem("Index")]
        [XmlArray("RGLimited")]
        public List<Index> RgLimitedVarList { get; set; }


        [XmlArrayItem("Index")]
        [XmlArray("ServerFee")]
        public List<Index> ServerFeeVarList { get; set; }

        public DwVarConfig()
        {
            StdFeeVarList = new List<Index>();
            FeeVarList = new List<Index>();
            OtherVarList = new List<Index>();
            RgLimitedVarList = new List<Index>();
            ServerFeeVarList = new List<Index>();
        }
    }


    /// <summary>
    /// Holds eight lists under Zy. The constructor fills them in a different order from the
    /// declarations, which has no effect on reading.
    /// </summary>
    [System.Serializable]
    [XmlRoot("Zy")]
    public class ZyVarConfig
    {
        [XmlArrayItem("Index")]
        [XmlArray("StdFee")]
        public List<Index> StdFeeVarList { get; set; }

        [XmlArrayItem("Index")]
        [XmlArray("Fee")]
        public List<Index> FeeVarList { get; set; }

        [XmlArrayItem("Index")]
        [XmlArray("Org")]
        public List<Index> OrgVarList { get; set; }

        [XmlArrayItem("Index")]
        [XmlArray("Other")]
        public List<Index> OtherVarList { get; set; }

        [XmlArrayItem("Index")]
        [XmlArray("Zlje")]
        public List<Index> ZljeVarList { get; set; }

        [XmlArrayItem("Index")]
        [XmlArray("Limited")]
        public List<Index> LimitedVarList { get; set; }

        [XmlArrayItem("Index")]
        [XmlArray("RGLimited")]
        public List<Index> RgLimitedVarList { get; set; }

        [XmlArrayItem("Index")]
        [XmlArray("ServerFee")]
        public List<Index> ServerFeeVarList { get; set; }

        public ZyVarConfig()
        {
            StdFeeVarList = new List<Index>();
            FeeVarList = new List<Index>();
            OrgVarList = new List<Index>();
            OtherVarList = new List<Index>();
            LimitedVarList = new List<Index>();
            RgLimitedVarList = new List<Index>();
            ServerFeeVarList = new List<Index>();
            ZljeVarList = new List<Index>();
        }
    }

    [System.Serializable]
    [XmlRoot("Type")]
    public class ZyItem
    {
        /// <summary>
        /// In and Out are parsed as long integers, so non-numeric or out-of-range text makes
        /// Deserialize throw, while a missing attribute leaves 0.
        /// </summary>
        [XmlAttribute("In")]
        public long In { get; set; }

        [XmlAttribute("Out")]
        public long Out { get; set; }

        [XmlAttribute("Token")]
        public string Token { get; set; }

        [XmlAttribute("Desc")]
        public string Desc { get; set; }
    }

    [System.Serializable]
    [XmlRoot("ZyType")]
    public class ZyType
    {
        /// <summary>
        /// XmlElement on a list means there is no wrapper element: repeated Type elements sit
        /// directly under ZyType, unlike the XmlArray lists above.
        /// </summary>
        [XmlElement("Type")]
        public List<ZyItem> TypeList { get; set; }

        public ZyType()
        {
            TypeList = new List<ZyItem>();
        }
    }
}
