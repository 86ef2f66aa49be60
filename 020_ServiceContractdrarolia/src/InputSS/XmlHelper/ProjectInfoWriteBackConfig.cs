/*
 * Loads an XML document rooted at Info into SummaryTitle groups, each holding Attribute entries
 * keyed by Token. A missing file yields an empty config, and the constructors create the lists up
 * front, so absent elements leave empty lists rather than null.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.InputSS.XmlHelper
{
    [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
    [System.Serializable]
    [XmlRoot(Namespace = "", IsNullable = false, ElementName = "Info")]
    public class ProjectInfoConfig
    {
        public ProjectInfoConfig()
        {
            InfoSummaryTitles = new List<InfoSummaryTitle>();
        }

        /// <summary>
        /// Repeated SummaryTitle elements sit directly under Info, with no wrapper element.
        /// </summary>
        [XmlElement("SummaryTitle")]
        public List<InfoSummaryTitle> InfoSummaryTitles { get; set; }
    }

    [System.Serializable]
    [XmlRoot("SummaryTitle")]
    public class InfoSummaryTitle
    {
        public InfoSummaryTitle()
        {
            AttributeItems = new List<AttributeItem>();
        }

        [XmlAttribute("Token")]
        public string Token { get; set; }

        [XmlElement("Attribute")]
        public List<AttributeItem> AttributeItems { get; set; }
    }

    [System.Serializable]
    [XmlRoot("Attribute")]
    public class AttributeItem
    {
        [XmlAttribute("SSValue")]
        public string SsValue { get; set; }

        [XmlAttribute("Token")]
        public string Token { get; set; }

        /// <summary>
        /// Value has no XML attribute, so XmlSerializer maps it to a child element named Value
        /// whose type is decided at runtime. It is filled while reading only if that element
        /// appears.
        /// </summary>
        public object Value { get; set; }
    }

    public class ProjectInfoWriteBackHelper
    {
        public static ProjectInfoConfig LoadProjectInfoConfig(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return new ProjectInfoConfig();
            }

            var serializer = new XmlSerializer(typeof(ProjectInfoConfig));

            using (var file = File.OpenRead(fileName))
            {
                var xmlReader = new XmlTextReader(file);
                // A null resolver stops the reader from loading external DTDs or entities that the
                // file references.
                xmlReader.XmlResolver = null;
                return (ProjectInfoConfig)serializer.Deserialize(xmlReader);
            }
        }
    }
}
