/*
 * Holds one check entry as XML attributes; it derives from the DevExpress ViewModelBase, but its
 * auto-properties raise no change notifications.
 */
using DevExpress.Mvvm;
using System;
using System.Xml;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.InputSSWC.Data
{
    [Serializable]
    public class BidCheckData : ViewModelBase
    {
        [XmlAttribute("CheckId")]
        public int CheckId { get; set; }
        [XmlAttribute("LowFee")]
        public string LowFee { get; set; }
        [XmlAttribute("LowJe")]
        public string LowJe { get; set; }
        [XmlAttribute("FeeName")]
        public string FeeName { get; set; }
        [XmlAttribute("CheckName")]
        public string CheckName { get; set; }
        /// <summary>
        /// When the attribute is absent on read, the property keeps its default of 0.
        /// </summary>
        [XmlAttribute("SelectIndex")]
        public int SelectIndex { get; set; }
    }
}
