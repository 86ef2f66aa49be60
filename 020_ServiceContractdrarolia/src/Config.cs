using System;
using System.Collections.Generic;

using System.Xml;
using System.Xml.Serialization;

namespace ServiceContract.drarolia
{
    [XmlRoot(ElementName = "Configuration")]
    [Serializable]
    public class Configuration
    {

        [XmlAttribute("version")]
        public string Version;

        [XmlAttribute("addversion")]
        public string AddVersion;

        [XmlAttribute("prjguid")]
        public string PrjGuid;

        [XmlAttribute("status")]
        public string Status;

        [XmlAttribute("tbguid")]
        public string TbGuid;

        [XmlElement("Summarys")]
        public Summarys Summarys { get; set; } = new Summarys();

        [XmlElement("Directorys")]
        public FileDirectorys FileDirectorys { get; set; } = new FileDirectorys();

        [XmlElement("EvaluationPoints")]
        public EvaluationPoints EvaluationPoints { get; set; } = new EvaluationPoints();

        [XmlElement("Attachments")]
        public Attachments Attachments { get; set; } = new Attachments();

        [XmlElement("Adds")]
        public Adds Adds { get; set; } = new Adds();


        [XmlElement("SingTenders")]
        public SingTenders SingTenders { get; set; } = new SingTenders();

        [XmlElement("TBDirectorys")]
        public TbDirectorys TbDirectorys { get; set; } = new TbDirectorys();
    }

    #region 摘要
    [XmlRoot("Summarys")]
    [Serializable]
    public class Summarys
    {
        /// <summary>
        /// 摘要标签
        /// </summary>
        [XmlElement("SummaryTitle")]
        public List<SummaryTitle> SummaryTitleList { get; set; } = new List<SummaryTitle>();
    }

    /// <summary>
    /// 摘要标签
    /// </summary>
    [XmlRoot("SummaryTitle")]
    [Serializable]
    public class SummaryTitle
    {
        [XmlAttribute("Token")]
        public string Token;
        [XmlAttribute("Text")]
        public string Text;

        [XmlAttribute("DisplayName")]
        public string DisplayName;

        [XmlElement("SummaryItems")]
        public List<SummaryItems> SummaryItemList { get; set; } = new List<SummaryItems>();
    }

    /// <summary>
    /// 摘要项数据
    /// </summary>
    [XmlRoot("SummaryItems")]
    [Serializable]
    public class SummaryItems
    {
        [XmlElement("SummaryItem")]
        public List<SummaryItem> SummaryItemList { get; set; } = new List<SummaryItem>();
    }

    /// <summary>
    /// 摘要项数据
    /// </summary>
    [XmlRoot("SummaryItem")]
    [Serializable]
    public class SummaryItem
    {
        [XmlAttribute("Token")]
        public string Token { get; set; }
        [XmlAttribute("Text")]
        public string Text { get; set; }
        private string _value { get; set; }
        [XmlAttribute("Value")]
        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                if(_value != null)
                {
                    _value = _value.Trim();
                }
            }
        }

        [XmlAttribute("Kind")]
        public string Kind { get; set; }

        [XmlAttribute("Required")]
        public string Required { get; set; }
        [XmlAttribute("Visible")]
        public string Visible { get; set; }

        [XmlAttribute("IsReadOnly")]
        public string IsReadOnly { get; set; }

        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }
    }
    #endregion

    #region 目录树
    /// <summary>
    /// 文件目录列表
    /// </summary>
    [XmlRoot("Directorys")]
    [Serializable]
    public class FileDirectorys
    {
        [XmlElement("Directory")]
        public List<FileDirectory> DirectoryList { get; set; } = new List<FileDirectory>();
    }

    /// <summary>
    /// 文件目录
    /// </summary>
    [XmlRoot("Directory")]
    [Serializable]
    public class FileDirectory
    {
        [XmlAttribute("Token")]
        public string Token;
        [XmlAttribute("Text")]
        public string Text;

        [XmlAttribute("DisplayName")]
        public string DisplayName;

        [XmlAttribute("Hint")]
        public string Hint;

        [XmlAttribute("ModuleRef")]
        public string ModuleRef;

        [XmlElement("Nodes")]
        public List<Nodes> NodesList { get; set; } = new List<Nodes>();
    }

    /// <summary>
    /// 目录列表
    /// </summary>
    [XmlRoot("Nodes")]
    [Serializable]
    public class Nodes
    {
        [XmlElement("Node")]
        public List<Node> NodeList { get; set; } = new List<Node>();
    }

    /// <summary>
    /// 目录
    /// </summary>
    [XmlRoot("Node")]
    [Serializable]
    public class Node
    {
        public Node()
        {
            DisplayName = "TzbNode";
        }
        /// <summary>
        /// 书签
        /// </summary>
        [XmlAttribute("BookMark")]
        public string BookMark { get; set; }

        [XmlAttribute("Token")]
        public string Token { get; set; }
        [XmlAttribute("Resmage")]
        public string Resmage { get; set; }
        private string _text;
        [XmlAttribute("Text")]
        public string Text
        {
            get
            {
                return string.IsNullOrWhiteSpace(_text) ? Ref : _text;
            }
            set
            {
                _text = value;
            }
        }
        [XmlAttribute("Hint")]
        public string Hint { get; set; }
        [XmlAttribute("Ref")]
        public string Ref { get; set; }
        [XmlAttribute("Offset")]
        public int Offset { get; set; }
        [XmlAttribute("ModuleRef")]
        public string ModuleRef { get; set; }

        [XmlAttribute("RootNodeName")]
        public string RootNodeName { get; set; }

        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }
        [XmlAttribute("Required")]
        public string Required { get; set; }

        [XmlElement("Nodes")]
        public List<Nodes> NodesList { get; set; } = new List<Nodes>();
    }

    #endregion

    #region  评分
    [XmlRoot("EvaluationPoints")]
    [Serializable]
    public class EvaluationPoints
    {
        [XmlElement("EvaluationPoint")]
        public List<EvaluationPoint> EvaluationPointList { get; set; } = new List<EvaluationPoint>();
    }


    [XmlRoot("EvaluationPoint")]
    [Serializable]
    public class EvaluationPoint
    {
        [XmlAttribute("Token")]
        public string Token { get; set; }
        [XmlAttribute("Text")]
        public string Text { get; set; }

        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }

        [XmlElement("EvaluationPointNodes")]
        public EvaluationPointNodes EvaluationPointNodes { get; set; } = new EvaluationPointNodes();
    }

    [XmlRoot("EvaluationPointNodes")]
    [Serializable]
    public class EvaluationPointNodes
    {
        [XmlElement("EvaluationPointNode")]
        public List<EvaluationPointNode> EvaluationPointNodeList { get; set; } = new List<EvaluationPointNode>();
    }

    [XmlRoot("EvaluationPointNode")]
    [Serializable]
    public class EvaluationPointNode
    {
        [XmlAttribute("Token")]
        public string Token { get; set; }
        [XmlAttribute("Text")]
        public string Text { get; set; }
        [XmlAttribute("DirectoryToken")]
        public string DirectoryToken { get; set; }
        [XmlAttribute("description")]
        public string Description { get; set; }

        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }

        [XmlElement("AddCategorys")]
        public AddCategorys AddCategorys { get; set; } = new AddCategorys();
    }


    [XmlRoot("AddCategorys")]
    [Serializable]
    public class AddCategorys
    {
        [XmlElement("AddCategory")]
        public AddCategory AddCategory { get; set; } = new AddCategory();
    }

    [XmlRoot("AddCategory")]
    [Serializable]
    public class AddCategory
    {
        [XmlAttribute("methodkey")]
        public string MethodKey { get; set; }

        [XmlAttribute("defaultkey")]
        public string DefaultKey { get; set; }
        [XmlAttribute("text")]
        public string Text { get; set; }
        [XmlAttribute("hint")]
        public string Hint { get; set; }

        [XmlAttribute("tokenref")]
        public string TokeRef { get; set; }

        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }

        [XmlIgnore]
        public string Des { get; set; }

        [XmlElement("description")]
        public XmlCDataSection Description
        {
            get
            {
                XmlDocument doc = new XmlDocument();
                return doc.CreateCDataSection(Des);
            }
            set
            {
                Des = value.Value;
            }
        }

        [XmlElement("adds")]
        public AddCategoryAdds AddCategoryAdds { get; set; } = new AddCategoryAdds();
    }

    [XmlRoot("adds")]
    [Serializable]
    public class AddCategoryAdds
    {
        [XmlAttribute("innertext")]
        public string Innertext { get; set; }

        [XmlAttribute("methodkey")]
        public string Methodkey { get; set; }

        [XmlAttribute("wayref")]
        public string Wayref { get; set; }
        [XmlAttribute("text")]
        public string Text { get; set; }

        [XmlElement("add")]
        public List<AddCategoryAdd> AddCategoryAdd { get; set; } = new List<AddCategoryAdd>();
    }

    [XmlRoot("add")]
    [Serializable]
    public class AddCategoryAdd
    {
        [XmlAttribute("innertext")]
        public string Innertext { get; set; }

        [XmlAttribute("text")]
        public string Text { get; set; }
        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }

        [XmlAttribute("tokenref")]
        public string Tokenref { get; set; }

        [XmlAttribute("datatype")]
        public string Datatype { get; set; }

        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }
    }
    #endregion

    #region 附件
    [XmlRoot("Attachments")]
    [Serializable]
    public class Attachments
    {
        [XmlElement("Attachment")]
        public List<Attachment> AttachmentList { get; set; } = new List<Attachment>();
    }

    [XmlRoot("Attachment")]
    [Serializable]
    public class Attachment
    {
        [XmlAttribute("FileType")]
        public string FileType { get; set; }
        [XmlAttribute("Relation")]
        public string Relation { get; set; }
        [XmlAttribute("Token")]
        public string Token { get; set; }
        [XmlAttribute("Value")]
        public string Value { get; set; }
        [XmlAttribute("FileHash")]
        public string FileHash { get; set; }

        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; } = "TzbAttachment";
    }
    #endregion

    #region 唱标
    [XmlRoot("Adds")]
    [Serializable]
    public class Adds
    {
        [XmlElement("Add")]
        public List<Add> AddList { get; set; } = new List<Add>();
    }

    [XmlRoot("Add")]
    [Serializable]
    public class Add
    {
        [XmlAttribute("Token")]
        public string Token { get; set; }
        [XmlAttribute("Value")]
        public string Value { get; set; }

        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }
    }

    [XmlRoot("SingTenders")]
    [Serializable]
    public class SingTenders
    {
        [XmlElement("SingTender")]
        public List<SingTender> SingTenderList { get; set; } = new List<SingTender>();
    }

    [XmlRoot("SingTender")]
    [Serializable]
    public class SingTender
    {
        [XmlAttribute("Text")]
        public string Text { get; set; }
        [XmlAttribute("Description")]
        public string Description { get; set; }
        [XmlAttribute("Units")]
        public string Units { get; set; }
        [XmlAttribute("TextValue")]
        public string TextValue { get; set; }

        [XmlAttribute("Token")]
        public string Token { get; set; }
        [XmlAttribute("Value")]
        public string Value { get; set; }

        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }
    }
    #endregion

    #region 投标汇总表
    [XmlRoot("TBDirectorys")]
    [Serializable]
    public class TbDirectorys
    {
        [XmlElement("Directory")]
        public List<FileDirectory> DirectoryList { get; set; } = new List<FileDirectory>();
    }
    #endregion
}
