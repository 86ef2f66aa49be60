/*
 * Maps an XML document onto objects and loads it from disk. The document has a DenominatedConfig
 * root that holds repeated Interface elements. Each Interface carries its settings as string
 * attributes, plus one nested InputConfig element whose attributes are file paths.
 * DenominatedConfigHelper is the entry point: callers pass a file name and get back a
 * DenominatedConfig, and a missing file gives an empty one rather than null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using log4net;

namespace ServiceContract.drarolia.Public
{
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false, ElementName = "DenominatedConfig")]
    public class DenominatedConfig
    {
        public DenominatedConfig()
        {
            // The list starts empty, so a config that was never deserialized, such as the
            // missing-file result, can be enumerated without a null check.
            InputInterfaces = new List<InputInterface>();
        }
        /// <summary>
        /// Interface elements sit directly under the root with no wrapping element, because
        /// XmlElement is used here instead of XmlArray.
        /// </summary>
        [XmlElement("Interface")]
        public List<InputInterface> InputInterfaces { get; set; }
    }

    [Serializable]
    [XmlRoot("Interface")]
    public class InputInterface
    {
        [XmlAttribute("Area")]
        public string Area { get; set; }

        [XmlAttribute("Type")]
        public string Type { get; set; }   
        [XmlAttribute("Denominated")]
        public string Denominated { get; set; }
        [XmlAttribute("ImportZbType")]
        public string ImportZbType { get; set; }
        [XmlAttribute("ImportKzjType")]
        public string ImportKzjType { get; set; }
        [XmlAttribute("ImportTbType")]
        public string ImportTbType { get; set; }
        [XmlAttribute("ZbDbToken")]
        public string ZbDbToken { get; set; }
        [XmlAttribute("ZbCheckToken")]
        public string ZbCheckToken { get; set; }
        [XmlAttribute("ZbReportToken")]
        public string ZbReportToken { get; set; }
        [XmlAttribute("TbDbToken")]
        public string TbDbToken { get; set; }
        [XmlAttribute("TbCheckToken")]
        public string TbCheckToken { get; set; }
        [XmlAttribute("LockToken")]
        public string LockToken { get; set; }
        [XmlAttribute("TbReportToken")]
        public string TbReportToken { get; set; }
        [XmlAttribute("ShowFee")]
        public string ShowFee { get; set; }
        [XmlAttribute("SetQdRateFeeToken")]
        public string SetQdRateFeeToken { get; set; }
        /// <summary>
        /// If a document omits the InputConfig element, this property stays null, so callers must
        /// check it before reading any paths.
        /// </summary>
        [XmlElement("InputConfig")]
        public InputConfig InputConfiginformation { get; set; }
    }

    [Serializable]
    [XmlRoot("InputConfig")]
    public class InputConfig
    {
        [XmlAttribute("ZbCheckConfigPath")]
        public string ZbCheckConfigPath { get; set; }
        [XmlAttribute("KzjCheckConfigPath")]
        public string KzjCheckConfigPath { get; set; }
        [XmlAttribute("TbCheckConfigPath")]
        public string TbCheckConfigPath { get; set; }

        [XmlAttribute("ZbReportPath")]
        public string ZbReportPath { get; set; }
        [XmlAttribute("KzjReportPath")]
        public string KzjReportPath { get; set; }
        [XmlAttribute("TbReportPath")]
        public string TbReportPath { get; set; }
    }

    public static class DenominatedConfigHelper
    {
        public static DenominatedConfig LoadDenominatedConfig(string fileName)
        {
            // A missing file is not treated as an error: callers receive a config with zero
            // interfaces.
            if (!File.Exists(fileName))
            {
                return new DenominatedConfig();
            }
            else
            {
                // An existing file is parsed as UTF-8 through XmlSerializerHelper into the same
                // root type.
                return XmlSerializerHelper.XmlDeserializeFromFile<DenominatedConfig>(fileName, Encoding.UTF8, true);
            }
        }
    }
}
