/*
 * Describes the XML layout of fee display data. A root ArrayOfPmsShowFee holds PmsShowFee elements
 * directly. Each of those carries Guid and BdName attributes and Index children whose values are
 * all string attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.Rate
{
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false, ElementName = "ArrayOfPmsShowFee")]
    public class ArrayOfPmsShowFee
    {
        /// <summary>
        /// XmlElement on a list means no wrapper element, and starting the list empty keeps it
        /// non-null on a new object or on a document with no such children.
        /// </summary>
        [XmlElement("PmsShowFee")]
        public List<PmsShowFee> PmsShowFee { get; set; } = new List<PmsShowFee>();
    }

    [Serializable]
    [XmlRoot("PmsShowFee")]
    public class PmsShowFee
    {
        [XmlAttribute("Guid")]
        public string Guid { get; set; }

        [XmlAttribute("BdName")]
        public string BdName { get; set; }

        [XmlElement("Index")]
        public List<Index> Index { get; set; } = new List<Index>();
    }

    [Serializable]
    [XmlRoot("Index")]
    public class Index
    {
        [XmlAttribute("Mid")]
        public string Mid;

        [XmlAttribute("Guid")]
        public string Guid;

        [XmlAttribute("CheckName")]
        public string CheckName;

        [XmlAttribute("Value")]
        public string Value;

        [XmlAttribute("FeeToken")]
        public string FeeToken;

        [XmlAttribute("CardinalityMode")]
        public string CardinalityMode;

        [XmlAttribute("CardinalityContent")]
        public string CardinalityContent;

        [XmlAttribute("SelectIndex")]
        public string SelectIndex;

        [XmlAttribute("SelsectValue")]
        public string SelsectValue;
    }
}
