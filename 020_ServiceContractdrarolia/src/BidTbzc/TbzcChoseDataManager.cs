/*
 * Reads one XML file into a TbzcChoseData.TjDataFileData object when the manager is built and
 * hands back that cached object on request. It also writes a given object back to the same file as
 * UTF-8. A second class declares nested types for a TjConfig root holding PdfSignList elements,
 * each carrying PdfSignItemList entries with a Name attribute and an integer Value attribute.
 */
using ServiceContract.drarolia.Public;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.BidTbzc
{

    public class TbzcChoseDataManager
    {
        private readonly string _filename;
        private readonly TbzcChoseData.TjDataFileData _signChoseData;
        public TbzcChoseDataManager(string filename)
        {
            // The file name has to be stored before CreatTj runs, because CreatTj reads _filename.
            _filename = filename;
            _signChoseData = CreatTj();
        }

        public TbzcChoseData.TjDataFileData CreatTj()
        {
            var signChoseData = XmlSerializerHelper.XmlDeserializeFromFile<TbzcChoseData.TjDataFileData>(_filename, Encoding.UTF8, true);
            return signChoseData;
        }

        public TbzcChoseData.TjDataFileData GetCreatSignChoseData()
        {
            return _signChoseData;
        }

        public bool SaveTjInfoFile(TbzcChoseData.TjDataFileData a)
        {

            // Any exception from writing becomes a false result. The cached object from
            // GetCreatSignChoseData is not replaced by the saved one, so it can differ from what
            // is now on disk.
            try
            {
                XmlSerializerHelper.XmlSerializeToFile(a, _filename, Encoding.UTF8);
            }
            catch (Exception)
            {
                return false;
            }

            return true;

        }

    }

    public class GetSignXml
    {
        [Serializable]
        [XmlRootAttribute(Namespace = "", IsNullable = false, ElementName = "TjConfig")]
        public class TjDataFileData
        {
            /// <summary>
            ///     PDF签章工具获取
            /// </summary>
            [XmlElement("PdfSignList")]
            public List<PdfSignItem> PdfSignList { get; set; }
        }

        public class PdfSignItem
        {
            /// <summary>
            ///   签章工具获取
            /// </summary>
            [XmlElement("PdfSignItemList")]
            public List<PdfSignData> PdfSignItemList { get; set; }
        }

        public class PdfSignData
        {
            [XmlAttribute("Name")]
            public string Name { get; set; }

            [XmlAttribute("Value")]
            public int Value { get; set; }
        }
    }
}
