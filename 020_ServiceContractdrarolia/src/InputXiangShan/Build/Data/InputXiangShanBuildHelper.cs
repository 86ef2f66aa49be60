/*
 * Reads and writes the whole cost-data document as XML through XmlSerializer. A missing file loads
 * as an empty root object rather than throwing.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.InputXiangShan.Build.Data
{
    /// <summary>
    /// XML帮助类
    /// </summary>
    public static class InputXiangShanBuildHelper
    {
        public static 浙江省建设工程计价成果文件数据标准 LoadXiangShanBuild(string fileName)
        {
            if (!File.Exists(fileName))
            {
                // Callers cannot tell a missing file from an empty document.
                return new 浙江省建设工程计价成果文件数据标准();
            }

            //从XML读取序列化对象
            XmlSerializer ser = new XmlSerializer(typeof(浙江省建设工程计价成果文件数据标准));
            using (FileStream fs = File.OpenRead(fileName))
            {
                XmlTextReader reader = new XmlTextReader(fs);
                // With no resolver, the reader will not fetch external DTDs or entities named in
                // the file.
                reader.XmlResolver = null;
                return (浙江省建设工程计价成果文件数据标准)ser.Deserialize(reader);
            }
        }

        /// <summary>
        /// 序列化成XML文件
        /// </summary>
        public static void SaveXiangShanBuild(浙江省建设工程计价成果文件数据标准 js, string filePath)
        {
            XmlSerializer ser = new XmlSerializer(typeof(浙江省建设工程计价成果文件数据标准));
            // FileMode.Create truncates any existing file, so a failed Serialize leaves it partly
            // written.
            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            {
                ser.Serialize(fs, js);
            }
        }
    }
}
