/*
 * Index table records read from an XML file whose root element is PMSWaterConservancyIndexs, with
 * repeated Index children. LoadWholeProject deserializes that file into HighWayConservancyIndexs.
 * It returns an empty table when the file does not exist.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace ServiceContract.drarolia.InputZheJiang.HighWay21.Data
{
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false, ElementName = "PMSWaterConservancyIndexs")]
    public  class HighWayConservancyIndexs
    {
        [XmlElement("Index")]
        public System.Collections.Generic.List<Index> Indices { get; set; }

        /// <summary>
        /// Keeps Indices non-null, so a table for a missing file can be enumerated without checks.
        /// </summary>
        public HighWayConservancyIndexs()
        {
            Indices = new List<Index>();
        }
    }

    [Serializable]
    [XmlRootAttribute("Index")]
    public  class Index
    {
        [XmlAttribute("ID")]
        public string Id { get; set; }
        [XmlAttribute("ChineseName")]
        public string ChineseName { get; set; }
        [XmlAttribute("PMS2")]
        public string PMS2 { get; set; }
        [XmlAttribute("Dzpb")]
        public string Dzpb { get; set; }
        /// <summary>
        /// Area is the last attribute read from the file; Value below is XmlIgnore, so
        /// LoadWholeProject always leaves it null.
        /// </summary>
        [XmlAttribute("Area")]
        public string Area { get; set; }
        /// <summary>
        /// 此值为单价计费标准计算值
        /// </summary>
        [XmlIgnore]
        public string Value { get; set; }
    }

    public static class DzpbVarHighWayrConservancyHalper
    {
      
        //载入
        public static HighWayConservancyIndexs LoadWholeProject(string  fileName)
        {
            if (!File.Exists(fileName))
                return new HighWayConservancyIndexs();
            XmlSerializer serializer = new XmlSerializer(typeof(HighWayConservancyIndexs));


            using (Stream stream = File.OpenRead(fileName))
            {
                System.Xml.XmlTextReader rd = new System.Xml.XmlTextReader(stream);
                // With no resolver, the reader does not fetch external DTDs or entities referenced
                // by the file.
                rd.XmlResolver = null;
                return (HighWayConservancyIndexs)serializer.Deserialize(rd);
            }
        }


 
    }
}
