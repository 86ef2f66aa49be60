using System.Collections.Generic;
using System.Text;
using ServiceContract.drarolia.Public;
using System.Xml.Serialization;
using System;

namespace ServiceContract.drarolia.zb
{
    public static class SignHelper
    {
        public static Sign CreateEditorConfigValue(string _sEditorConfigFileName)
        {
            return XmlSerializerHelper.XmlDeserializeFromFile<Sign>(_sEditorConfigFileName, Encoding.UTF8, true);
        }
    }

    [XmlRoot(ElementName = "configuration")]
    [Serializable]
    public class Sign
    {
        [XmlArray("signs"), XmlArrayItem("sign", IsNullable = false)]
        public List<sign> Signs { get; set; }
    }

    [Serializable]
    public class sign
    {
        [XmlAttribute("token")]
        public string Token { get; set; }
        [XmlAttribute("description")]
        public string Description { get; set; }
        [XmlAttribute("value")]
        public string Value { get; set; }

        [XmlElement("node")]
        public List<node> Nodes { get; set; } = new List<node>();
    }
    [Serializable]
    public class node
    {
        [XmlAttribute("signtype")]
        public string Signtype { get; set; }
    }
}
