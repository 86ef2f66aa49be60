/*
 * Loads the CanUseMobileCa settings file. It holds a list of AreaItem names and an optional
 * HaveRegionPermissions block that pairs area codes with request codes. A missing file is not an
 * error: the caller simply gets an empty settings object.
 */
using ServiceContract.drarolia.Public;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.tb
{
    public static class CheckUseMobileCaHelper
    {
        public static CanUseMobileCa LoadMobileCaHelper(string fileName)
        {
            if (!File.Exists(fileName))
            {
                // The default object has an empty AreaItems list but a null HaveRegionPermissions,
                // so callers must check it before reading CaAreaCode.
                return new CanUseMobileCa();
            }
            else
            {
                XmlSerializer xs = new XmlSerializer(typeof(CanUseMobileCa));
                using (FileStream fs = File.OpenRead(fileName))
                {
                    XmlTextReader reader = new XmlTextReader(fs);
                    // With DTD processing prohibited and no resolver, a document containing a
                    // DOCTYPE is rejected and no external resources are fetched.
                    reader.DtdProcessing = DtdProcessing.Prohibit;
                    reader.XmlResolver = null;
                    return (CanUseMobileCa)xs.Deserialize(reader);
                }
            }
        }
    }

    /// <summary>
    /// 文件节点
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false, ElementName = "CanUseMobileCa")]
    public class CanUseMobileCa
    {
        public CanUseMobileCa()
        {
            // Initialized so a file without AreaItem elements still gives an empty list.
            AreaItems = new List<AreaItem>();
        }

        [XmlElement("AreaItem")]
        public List<AreaItem> AreaItems { get; set; }

        /// <summary>
        /// 配置项节点
        /// </summary>
        [XmlElement("HaveRegionPermissions")]
        public HaveRegionPermissions HaveRegionPermissions { get; set; }
    }

    /// <summary>
    /// 文件节点
    /// </summary>
    [Serializable]
    [XmlRoot("AreaItem")]
    public class AreaItem
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }


    }

    /// <summary>
    /// 属性节点
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false, ElementName = "HaveRegionPermissions")]
    public class HaveRegionPermissions
    {
        /// <summary>
        /// This list has no initializer, so it stays null on a new object.
        /// </summary>
        [XmlElement("CaAreaCode")]
        public List<CaAreaCode> CaAreaCode { get; set; }
    }

    /// <summary>
    /// 属性节点
    /// </summary>
    [Serializable]
    [XmlRoot("CaAreaCode")]
    public class CaAreaCode
    {
        [XmlAttribute("AreaCode")]
        public string AreaCode { get; set; }

        [XmlAttribute("RequestCode")]
        public string RequestCode { get; set; }
    }
}
