/*
 * Loads and saves a UTF-8 XML file through XmlSerializerHelper. SignDataXml reads the file once in
 * its constructor into a GetSignXml.TjDataFileData and hands that instance out. SaveTjInfoFile
 * serializes a given object back to the same path and reports failure as false instead of
 * throwing. TbzcChoseData nests XML classes rooted at a TjConfig element: TjDataFile entries
 * holding selected items and input strings, and PreViewPdf groups of token entries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using ServiceContract.drarolia.Public;

namespace ServiceContract.drarolia.BidTbzc
{
    internal class CustomConfigurationManager
    {
    }

    public class SignDataXml
    {
        private readonly string _filename;
        /// <summary>
        /// Filled once by the constructor and returned as it is by GetCreatSignChoseData.
        /// SaveTjInfoFile does not refresh it, so saving a different object leaves this cached
        /// value out of date.
        /// </summary>
        private readonly GetSignXml.TjDataFileData _signChoseData;
        public SignDataXml(string filename)
        {
            _filename = filename;
            _signChoseData = CreatTj();
        }
        /// <summary>
        /// Public and rereads the file on each call; it does not update _signChoseData.
        /// </summary>
        public GetSignXml.TjDataFileData CreatTj()
        {
            
            var signObj = XmlSerializerHelper.XmlDeserializeFromFile<GetSignXml.TjDataFileData>(_filename, Encoding.UTF8, true);
            return signObj;

        }
        public GetSignXml.TjDataFileData GetCreatSignChoseData()
        {

            return _signChoseData;
          
        }

        /// <summary>
        /// Every exception from serialization is caught and turned into false, so its cause is
        /// lost. True means only that the helper returned without throwing.
        /// </summary>
        public bool SaveTjInfoFile(GetSignXml.TjDataFileData a)
        {
            try
            {
                XmlSerializerHelper.XmlSerializeToFile(a, _filename, Encoding.UTF8);
            }
            catch(Exception)
            {
                return false;
            }
            return true;
        }
    }
    public class TbzcChoseData
    {
        [Serializable]
        [XmlRootAttribute("TjConfig", Namespace = "",
            IsNullable = false)]
        public class TjDataFileData
        {

            /// <summary>
            /// No constructor initializes these lists, so a new instance starts with them null.
            /// Each item is written as a repeated element directly under the root.
            /// </summary>
            [XmlElement("TjDataFile")]
            public List<TjInfoItems> TjDataFile { get; set; }

            [XmlElement("PreViewPdf")]
            public List<PreViewPdfItem> PreViewPdf { get; set; }

        }

        public class TjInfoItems
        {
            [XmlAttribute("TjInfoItem")]
            public string TjInfoItem { get; set; }
             [XmlAttribute("TjMethodSelected")]
            public string TjMethodSelected { get; set; }

            [XmlElement("TbzcSelectedItems")]
            public List<TbzcSelectedItems> TbzcSelectedItems { get; set; }

            [XmlElement("TbzcInputString")]
            public List<TbzcInputString> TbzcInputStringItems { get; set; }

        }

        public class TbzcSelectedItems
        {
            [XmlAttribute("ScoreItemText")]
            public string ScoreItemText { get; set; }

             [XmlAttribute("ScoreItemToken")]
            public string ScoreItemToken { get; set; }
            
        }

        public class TbzcInputString
        {
            [XmlAttribute("BusZcInputStr")]
            public string BusZcInputStr { get; set; }
            [XmlAttribute("TecZcInputStr")]
            public string TecZcInputStr { get; set; }
            [XmlAttribute("CreZcInputStr")]
            public string CreZcInputStr { get; set; }
            [XmlAttribute("ZgZcInputStr")]
            public string ZgZcInputStr { get; set; }
            [XmlAttribute("QtZcInputStr")]
            public string QtZcInputStr { get; set; }

        }

        public class PreViewPdfItem
        {
            [XmlElement("PreViewPdfItem")]
            public List<PreViewItem> PreViewItem { get; set; }
        }

        public class PreViewItem
        {
            [XmlAttribute("Token")]
            public string Token { get; set; }
            /// <summary>
            /// Typed as int, so when reading, the attribute text must parse as an integer or
            /// deserialization fails.
            /// </summary>
            [XmlAttribute("ViewItem")]
            public int ViewItem { get; set; }
            
        }
    }
}
