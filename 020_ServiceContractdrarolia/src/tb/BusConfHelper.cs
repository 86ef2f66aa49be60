/*
 * Reads and writes the bus.xml platform configuration. Its root bus element holds project and
 * version attributes, a files element listing project files, and a projectinfo element. In
 * projectinfo, the zbinfo and tbinfo wrapper elements each hold token/value node items, and these
 * two lists have no initializer, so they are null on a freshly built Projectinfo. Loading goes
 * through XmlSerializerHelper with UTF-8, and saving uses a plain XmlSerializer over a file
 * stream. Both rely on the classes below as the single description of the file layout.
 */
using ServiceContract.drarolia.Public;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;

namespace ServiceContract.drarolia.tb
{
    public static class BusConfHelper
    {
        public static BusConf CreateEditorConfigValue(string _sEditorConfigFileName)//反序列化平台配置文件bus.xml
        {
            return XmlSerializerHelper.XmlDeserializeFromFile<BusConf>(_sEditorConfigFileName, Encoding.UTF8, true);
        }

        public static void SaveBusConf(string path, BusConf cf)
        {
            XmlSerializer xs = new XmlSerializer(typeof(BusConf));
            // FileMode.Create overwrites an existing file, and since no XmlWriterSettings are
            // passed, unlike PrjShowFee, indentation and encoding follow the serializer's
            // defaults.
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                xs.Serialize(fs, cf);
            }
        }
    }

    /// <summary>
    /// 平台配置文件bus.xml
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false, ElementName = "bus")]
    public class BusConf
    {
        /// <summary>
        /// 系统版本号
        /// </summary>
        [XmlAttribute("prjversion")]
        public string PrjVersion { get; set; }

        /// <summary>
        /// 项目名称
        /// </summary>
        [XmlAttribute("prjname")]
        public string PrjName { get; set; }

        /// <summary>
        /// 公司名称
        /// </summary>
        [XmlAttribute("companyname")]
        public string CompanyName { get; set; }

        /// <summary>
        /// 项目ID
        /// </summary>
        [XmlAttribute("prjid")]
        public string Prjid { get; set; }

        /// <summary>
        /// 配置文件版本
        /// </summary>
        [XmlAttribute("version")]
        public string Version { get; set; }

        /// <summary>
        /// 法人代码
        /// </summary>
        [XmlAttribute("prjlawer")]
        public string Prjlawer { get; set; }

        /// <summary>
        /// 所属区域
        /// </summary>
        [XmlAttribute("prjzjy")]
        public string Prjzjy { get; set; }

        /// <summary>
        /// 工程文件
        /// </summary>
        [XmlElement("files")]
        public BusFiles BusFiles { get; set; }

        /// <summary>
        /// 项目信息节点
        /// </summary>
        [XmlElement("projectinfo")]
        public Projectinfo Projectinfo { get; set; }

    }

    /// <summary>
    /// 工程文件配置节点（文件）
    /// </summary>
    [Serializable]
    [XmlRoot("files")]
    public class BusFiles
    {
        /// <summary>
        /// Starting with an empty list means a files element without file children still yields an
        /// empty list. CountIndex is a separate count attribute that nothing here ties to
        /// FileNodes.Count, so callers must keep the two in step.
        /// </summary>
        public BusFiles()
        {
            FileNodes = new List<FileNode>();
        }

        /// <summary>
        /// 文件个数
        /// </summary>
        [XmlAttribute("count")]
        public int CountIndex { get; set; }

        /// <summary>
        /// 文件节点（列表）
        /// </summary>
        [XmlElement("file")]
        public List<FileNode> FileNodes { get; set; }
    }

    /// <summary>
    /// 文件配置节点
    /// </summary>
    [Serializable]
    [XmlRoot("file")]
    public class FileNode
    {
        /// <summary>
        /// 文件名
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }
        /// <summary>
        /// 文件路径
        /// </summary>
        [XmlAttribute("location")]
        public string Location { get; set; }

        /// <summary>
        /// The type and description attributes are plain strings with no checks, and an absent
        /// attribute deserializes as null.
        /// </summary>
        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlAttribute("description")]
        public string Description { get; set; }
    }

    /// <summary>
    /// bus.xml 项目信息节点
    /// </summary>
    [Serializable]
    public class Projectinfo
    {
        /// <summary>
        /// 招标文件属性节点
        /// </summary>
        [XmlArray("zbinfo")]
        [XmlArrayItem("node", IsNullable = false)]
        public List<node> ZbFileNodes { get; set; }

        /// <summary>
        /// 投标文件属性节点
        /// </summary>
        [XmlArray("tbinfo")]
        [XmlArrayItem("node", IsNullable = false)]
        public List<node> TbFileNodes { get; set; }

    }

    /// <summary>
    /// 招标/投标文件属性节点
    /// </summary>
    [Serializable]
    public class node
    {
        /// <summary>
        /// 属性Token
        /// </summary>
        [XmlAttribute("token")]
        public string Token { get; set; }
        /// <summary>
        /// 属性值
        /// </summary>
        [XmlAttribute("value")]
        public string Value { get; set; }
    }
}
