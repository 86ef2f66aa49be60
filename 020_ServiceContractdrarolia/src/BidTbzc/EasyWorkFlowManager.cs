/*
 * XML object model of a workflow configuration, plus a loader for it. FlowConfigurationManager
 * deserializes the whole file into a Configuration once, in its constructor, through
 * XmlSerializerHelper with UTF-8. GetConfiguration then returns that cached instance, so later
 * changes to the file are not picked up. Configuration wraps one WorkFlowProcess, whose attributes
 * describe the process instance and its template. Its ProcessActivitys element holds Activity and
 * AssociateData lists plus an argument block. Most constructors fill their members with defaults,
 * so objects built in code serialize without null sections.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ServiceContract.drarolia.Public;


namespace ServiceContract.drarolia.BidTbzc
{
    /// <summary>
    /// This class has no members, so it always serializes as an empty element, and any child
    /// content in a file is skipped when reading.
    /// </summary>
    [Serializable]
    [XmlRootAttribute("ProcessArguments", Namespace = "",
       IsNullable = false)]
    public class ProcessArguments
    {


    }

    public class FlowConfigurationManager
    {
        private readonly string _filename;
        /// <summary>
        /// Assigned only by the constructor, so every GetConfiguration call returns the same
        /// object. Changes made through it are shared by all callers and are not written back to
        /// the file.
        /// </summary>
        private Configuration _flowConfiguration;
        /// <summary>
        /// The file is read here rather than on first access, so whatever XmlSerializerHelper does
        /// with a missing or malformed file happens during construction.
        /// </summary>
        public FlowConfigurationManager(string filename)
        {
            _filename = filename;
            _flowConfiguration = CreateConfiguration();
        }
        private Configuration CreateConfiguration()
        {
            var configObj = XmlSerializerHelper.XmlDeserializeFromFile<Configuration>(_filename, Encoding.UTF8, true);
            return configObj;

        }

        public Configuration GetConfiguration()
        {
            return _flowConfiguration;
        }
    }

    [Serializable]
    [XmlRootAttribute("Configuration", Namespace = "",
       IsNullable = false)]
    public class Configuration
    {
        [XmlElement("WorkFlowProcess")]
        public WorkFlowProcess WorkFlowProcess { get; set; }

        public Configuration()
        {
            this.WorkFlowProcess = new WorkFlowProcess();
        }

    }
    /// <summary>
    /// All attributes are strings, dates and status included, so XML reading checks no format. The
    /// constructor sets ProcessStatus and ModelVersion to "0" and the rest to empty, which writes
    /// them as present but empty attributes.
    /// </summary>
    [Serializable]
    [XmlRootAttribute("WorkFlowProcess")]
    public class WorkFlowProcess
    {
        /// <summary>
        /// 上级实例ID
        /// </summary>
        [XmlAttribute("ParentProcessID")]
        public string ParentProcessId { get; set; }

        /// <summary>
        /// 流程实例ID
        /// </summary>
        [XmlAttribute("ProcessID")]
        public string ProcessId { get; set; }

        /// <summary>
        /// 流程实例名称
        /// </summary>
        [XmlAttribute("ProcessTitle")]
        public string ProcessTitle { get; set; }
        /// <summary>
        /// 流程实例状态
        /// </summary>
        [XmlAttribute("ProcessStatus")]
        public string ProcessStatus { get; set; }
        /// <summary>
        /// 流程实例启动者
        /// </summary>
        [XmlAttribute("ProcessOwner")]
        public string ProcessOwner { get; set; }
        /// <summary>
        /// 流程实例启动者姓名
        /// </summary>
        [XmlAttribute("ProcessOwnerName")]
        public string ProcessOwnerName { get; set; }
        /// <summary>
        /// 流程实例创建时间
        /// </summary>
        [XmlAttribute("ProcessCreateDate")]
        public string ProcessCreateDate { get; set; }
        /// <summary>
        /// 流程实例结束时间
        /// </summary>
        [XmlAttribute("ProcessClosingDate")]
        public string ProcessClosingDate { get; set; }
        /// <summary>
        /// 活动实例数据的实体上下文
        /// </summary>
        [XmlAttribute("EntityContext")]
        public string EntityContext { get; set; }
        /// <summary>
        /// 工作流模板ID
        /// </summary>
        [XmlAttribute("ModelID")]
        public string ModelId { get; set; }
        /// <summary>
        /// 工作流模板名称
        /// </summary>
        [XmlAttribute("ModelName")]
        public string ModelName { get; set; }
        /// <summary>
        /// 工作流模板标题
        /// </summary>
        [XmlAttribute("ModelTitle")]
        public string ModelTitle { get; set; }
        /// <summary>
        /// 工作流模板组ID
        /// </summary>
        [XmlAttribute("ModelGroupID")]
        public string ModelGroupId { get; set; }
        /// <summary>
        /// 工作流模板组名称
        /// </summary>
        [XmlAttribute("ModelGroupName")]
        public string ModelGroupName { get; set; }
        /// <summary>
        /// 工作流模板版本号
        /// </summary>
        [XmlAttribute("ModelVersion")]
        public string ModelVersion { get; set; }

        [XmlElement("ProcessActivitys")]
        public ProcessActivitys ProcessActivitys { get; set; }

        /// <summary>
        /// A ProcessArguments element can appear both here and inside ProcessActivitys; the two are
        /// separate objects.
        /// </summary>
        [XmlElement("ProcessArguments")]
        public ProcessArguments ProcessArguments { get; set; }

        public WorkFlowProcess()
        {
            ParentProcessId = string.Empty;
            ProcessId = string.Empty;
            ProcessTitle = string.Empty;
            ProcessStatus = "0";
            ProcessOwner = string.Empty;
            ProcessOwnerName = string.Empty;
            ProcessCreateDate = string.Empty;
            ProcessClosingDate = string.Empty;
            EntityContext = string.Empty;
            ModelId = string.Empty;
            ModelName = string.Empty;
            ModelTitle = string.Empty;
            ModelGroupId = string.Empty;
            ModelGroupName = string.Empty;
            ModelVersion = "0";
            ProcessActivitys = new ProcessActivitys();
            ProcessArguments =new ProcessArguments();

        }

    }

    /// <summary>
    /// Unlike ProcessActivitys, XmlElement on the list writes each Activity directly under the
    /// root, with no wrapper element.
    /// </summary>
    [Serializable]
    [XmlRootAttribute("Activitys")]
    public class Activitys
    {
        [XmlElement("Activity")]
        public List<Activity> ActivityList { get; set; }

        public Activitys()
        {
            ActivityList = new List<Activity>();
        }
    }

    /// <summary>
    /// (自定义)流程活动
    /// </summary>
    [Serializable]
    [XmlRootAttribute("ProcessActivitys")]
    public class ProcessActivitys
    {
        /// <summary>
        /// 活动
        /// </summary>
        [XmlArray("Activitys")]
        [XmlArrayItem("Activity")]
        public List<Activity> Activitys { get; set; }

        [XmlArray("Associates")]
        [XmlArrayItem("Associate")]
        public List<AssociateData> Associates { get; set; }



        /// <summary>
        /// Left null by the constructor. XmlSerializer omits a null element when writing, so this
        /// block appears only when it is assigned.
        /// </summary>
        [XmlElement("ProcessArguments")]
        public ProcessArguments ProcessArguments { get; set; }

        public ProcessActivitys()
        {
            Activitys = new List<Activity>();
            Associates = new List<AssociateData>();
        }
    }



}
