using System.Collections.Generic;
using System.Text;
using ServiceContract.drarolia.Public;
using System.Xml.Serialization;
using System;

namespace ServiceContract.drarolia.zb
{
    public static class CheckPointCfgHelper
    {
        public static CheckPointCfg CreateEditorConfigValue(string _sEditorConfigFileName)
        {
            return XmlSerializerHelper.XmlDeserializeFromFile<CheckPointCfg>(_sEditorConfigFileName, Encoding.UTF8, true);
        }
    }

    [XmlRoot(ElementName = "CheckConfiguration")]
    [Serializable]
    public class CheckPointCfg
    {
        [XmlArray("CheckPoints"), XmlArrayItem("CheckPoint", IsNullable = false)]
        public List<CheckPoint> CheckPoints { get; set; }
    }

    [Serializable]
    public class CheckPoint
    {
        [XmlAttribute("Token")]
        public string Token { get; set; }
        [XmlAttribute("Text")]
        public string Text { get; set; }
        [XmlAttribute("Check")]
        public string Check { get; set; }

        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }
    }
}
