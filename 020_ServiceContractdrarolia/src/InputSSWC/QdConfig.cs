using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.InputSSWC
{
    /// <summary>
    /// 多清单配置（QdConfig.xml）
    /// </summary>
    [XmlRoot(ElementName = "QdConfig")]
    [Serializable]
    public class QdConfig
    {
        public QdConfig()
        {
            QdItems = new List<QdItem>();
        }

        [XmlElement(ElementName = "QdItem")]
        public List<QdItem> QdItems { get; set; }
    }

    /// <summary>
    /// 一个清单：数据库文件和清单文件（相对项目临时目录）
    /// </summary>
    [Serializable]
    public class QdItem
    {
        [XmlAttribute]
        public string DbPath { get; set; }

        [XmlAttribute]
        public string QdPath { get; set; }
    }

    public static class TwoJjQdConfigHelper
    {
        public static QdConfig LoadQdConfig(string path)
        {
            var xs = new XmlSerializer(typeof(QdConfig));
            using (var fs = File.OpenRead(path))
            {
                XmlTextReader xmlReader = new XmlTextReader(fs);
                xmlReader.XmlResolver = null;
                return (QdConfig)xs.Deserialize(xmlReader);
            }
        }
    }
}
