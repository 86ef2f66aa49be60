/*
 * Maps a PMSWaterConservancyIndexs XML file onto a list of Index records whose data are XML
 * attributes. A helper loads the file and returns an empty list when the file does not exist.
 */
namespace ServiceContract.drarolia.InputChiZhou.Water.Data
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;

    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false, ElementName = "PMSWaterConservancyIndexs")]
    public class WaterConservancyIndexs
    {
        public WaterConservancyIndexs()
        {
            // Creating the list here keeps Indices non-null when the root has no Index children
            // and when the file is missing.
            Indices = new List<Index>();
        }

        /// <summary>
        /// No wrapper element is used, so each Index child of the root becomes one entry in the
        /// list.
        /// </summary>
        [XmlElement("Index")]
        public List<Index> Indices { get; set; }
    }

    [Serializable]
    [XmlRoot("Index")]
    public class Index
    {
        public Index()
        {
        }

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

        // xml里面不保存
        [XmlIgnore]
        public string Value { get; set; }
    }

    public static class DzpbVarWaterConservancyIndexsHelper
    {
        public static WaterConservancyIndexs LoadWholeProject(string fileName)
        {
            if (File.Exists(fileName) == false)
            {
                return new WaterConservancyIndexs();
            }
            var xmlSerialize = new XmlSerializer(typeof(WaterConservancyIndexs));
            using (var stream = System.IO.File.OpenRead(fileName))
            {
                var reader = new XmlTextReader(stream);
                // With a null resolver, the reader does not load any external DTD or entity named
                // in the file.
                reader.XmlResolver = null;
                return (WaterConservancyIndexs)xmlSerialize.Deserialize(reader);
            }
        }
    }
}
