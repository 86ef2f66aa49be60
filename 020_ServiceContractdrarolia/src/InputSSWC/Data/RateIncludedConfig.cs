/*
 * Reads and writes a list of rate items as an XML file whose root is RateIncludedConfig, with each
 * item stored as a RateIncluded element; load and save each build a serializer for that same type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.InputSSWC.Data
{
    /// <summary>
    /// 展示费率的设置
    /// </summary>
    [XmlRoot(ElementName = "RateIncludedConfig")]
    [Serializable]
    public class RateIncludedConfig
    {
        public RateIncludedConfig()
        {
            // A new config with no items gives an empty list rather than null.
            RateItems = new List<RateItem>();
        }

        [XmlElement(ElementName = "RateIncluded")]
        public List<RateItem> RateItems { get; set; }
    }

    public static class RateIncludedConfigHelper
    {
        public static RateIncludedConfig LoadRateIncludedConfig(string path)
        {
            var xs = new XmlSerializer(typeof(RateIncludedConfig));
            using (var fs = File.OpenRead(path))
            {
                XmlTextReader xmlReader = new XmlTextReader(fs);
                // Clearing the resolver keeps the reader from fetching external resources named in
                // the file.
                xmlReader.XmlResolver = null;
                return (RateIncludedConfig)xs.Deserialize(xmlReader);
            }
        }

        public static void SaveRateIncludedConfig(string path, RateIncludedConfig cf)
        {
            var xs = new XmlSerializer(typeof(RateIncludedConfig));
            // FileMode.Create replaces any existing file at the path.
            using (FileStream fs1 = new FileStream(path, FileMode.Create))
            {
                xs.Serialize(fs1, cf);
            }
        }
    }
}
