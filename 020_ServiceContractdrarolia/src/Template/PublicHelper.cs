using System;
using System.Collections.Generic;

using System.Xml;
using System.Xml.Serialization;
using System.IO;


namespace ServiceContract.drarolia.Template
{
    #region TemplateDirectory 目录文件

    public static class TemplateDirectoryHelper
    {
        public static TemplateDirectory LoadTemplateDirectory(string fileName)
        {
            if (!File.Exists(fileName))
            {    
                return new TemplateDirectory();
            }
            XmlSerializer serializer = new XmlSerializer(typeof(TemplateDirectory));
            using (FileStream fs = File.OpenRead(fileName))
            {
                XmlTextReader reader = new XmlTextReader(fs);
                reader.XmlResolver = null;
                return (TemplateDirectory)serializer.Deserialize(reader);
            }
        }
    }
    #endregion

    #region 编辑器配置

    public static class TemplateConfigurationHelper
    {
        public static void SaveTemplateConfiguration(string path, TemplateConfiguration cf)
        {
            var serializer = new XmlSerializer(typeof(TemplateConfiguration));
            using (var stream = new FileStream(path, FileMode.Create))
            {
                serializer.Serialize(stream, cf);
            }
        }
    }

    [XmlRoot(ElementName = "Configuration")]
    [Serializable]
    public class TemplateConfiguration
    {
        [XmlElement("Directorys")]
        public TemplateDirectorys Directorys { get; set; }

        [XmlElement("Elements")]
        public TemplateElements Elements { get; set; }
    }

    [XmlRoot("Directorys")]
    [Serializable]
    public class TemplateDirectorys
    {
        [XmlElement("Directory")]
        public List<TemplateDirectory> DirectoryList { get; set; }
    }

    [XmlRoot("Directory")]
    [Serializable]
    public class TemplateDirectory
    {
        [XmlAttribute("Token")]
        public string Token;
        [XmlAttribute("Text")]
        public string Text;

        [XmlAttribute("Hint")]
        public string Hint;

        [XmlAttribute("Ver")]
        public string Ver;
        [XmlAttribute("DisplayName")]
        public string DisplayName;

        //目录分为二级
        [XmlElement("Directorys")]
        public TemplateDirectorys Directorys { get; set; }

        [XmlElement("Elements")]
        public TemplateElements Elements { get; set; }
    }

    #region 模板元素

    [XmlRoot("Elements")]
    [Serializable]
    public class TemplateElements
    {
        [XmlElement("Element")]
        public List<TemplateElement> ElementsList { get; set; }
    }

    [XmlRoot("Elements")]
    [Serializable]
    public class TemplateElement
    {
        [XmlAttribute("Token")]
        public string Token;
        [XmlAttribute("Text")]
        public string Text;
        [XmlAttribute("Hint")]
        public string Hint;

        [XmlAttribute("URI")]
        public string Uri;

        [XmlAttribute("DisplayName")]
        public string DisplayName;
    }


    #endregion

    #endregion
}
