/*
 * Reads and writes the 浙江省建设工程计价成果文件数据标准 root object as XML through XmlSerializer, with each
 * method building its own serializer per call; the load turns a file into the object graph and the
 * save writes one back out.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.InputZheJiang.Build.Data
{
    /// <summary>
    /// 导入浙江省建设工程计价成果文件数据标准方法类
    /// </summary>
  public static  class InputZheJiangBuildHelper
  {
        /// <summary>
        /// 加载浙江省建设工程计价成果文件数据标准
        /// </summary>
        /// <param name="fileName">浙江省建设工程计价成果文件数据标准（文件名）</param>
        public static 浙江省建设工程计价成果文件数据标准 LoadZheJiangBuild(string fileName)
        {
            // A missing file gives a new empty root object instead of an exception, so every
            // section on it stays null.
            if (!File.Exists(fileName))
            {
                return new 浙江省建设工程计价成果文件数据标准();
            }
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(浙江省建设工程计价成果文件数据标准));
            using (var stream = System.IO.File.OpenRead(fileName))
            {
                XmlTextReader xmlReader = new XmlTextReader(stream);
                // With no resolver, the reader does not fetch external entities or DTDs named in
                // the file.
                xmlReader.XmlResolver = null;
                return xmlSerializer.Deserialize(xmlReader) as 浙江省建设工程计价成果文件数据标准;
            }
        }


        public static void SaveZheJiangBuild(浙江省建设工程计价成果文件数据标准 js, string filePath)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(浙江省建设工程计价成果文件数据标准));
            // FileMode.Create truncates any existing file at this path before writing.
            using (System.IO.FileStream stream = new System.IO.FileStream(filePath, System.IO.FileMode.Create))
            {
                xmlSerializer.Serialize(stream, js);
            }
        }
        
    }
}
