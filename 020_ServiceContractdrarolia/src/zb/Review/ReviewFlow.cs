using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
// ReSharper disable InconsistentNaming

namespace ServiceContract.drarolia.zb.Review
{
    public class ReviewFlowRepositoryManager
    {
        private readonly string _filename;
        private ReviewFlowRepository _rwFlowRepository;

        public ReviewFlowRepositoryManager(string filename)
        {
            _filename = filename;
            _rwFlowRepository = CreateReviewFlowRepository();
        }

        private ReviewFlowRepository CreateReviewFlowRepository()
        {
            return Public.XmlSerializerHelper.XmlDeserializeFromFile<ReviewFlowRepository>(_filename, Encoding.UTF8, true);
        }

        public ReviewFlowRepository GetReviewFlowRepository()
        {
            return _rwFlowRepository;
        }

        public ReviewFlow GetFirstReviewFlow()
        {
            return _rwFlowRepository.Reviewflows.RflowList.FirstOrDefault();
        }
    

        public void SaveData()
        {
            Public.XmlSerializerHelper.XmlSerializeToFile(_rwFlowRepository, _filename, Encoding.UTF8);
        }
    }

    [Serializable]
    [XmlRoot(ElementName = "ReviewFlowRepository", Namespace = "", IsNullable = false)]
    public class ReviewFlowRepository
    {
        public ReviewFlowRepository()
        {
            Reviewflows = new ReviewFlows();
        }

        [XmlElement("ReviewFlows")]
        public ReviewFlows Reviewflows { get; set; }
    }

    [Serializable]
    [XmlRoot("ReviewFlows")]
    public class ReviewFlows
    {
        public ReviewFlows()
        {
            RflowList = new List<ReviewFlow>();
        }

        [XmlElement("ReviewFlow")]
        public List<ReviewFlow> RflowList { get; set; }
    }

    [Serializable]
    [XmlRoot("ReviewFlow")]
    public class ReviewFlow
    {
        public ReviewFlow()
        {
            Des = string.Empty;
            Defaultflow = string.Empty;
            Defaultrwkey = string.Empty;
            DisplayName = string.Empty;
            Flowid = string.Empty;
            Image = string.Empty;
            Rwkeys = string.Empty;
            Template = string.Empty;
            Text = string.Empty;
            Tokenref = string.Empty;
            Uri = string.Empty;
        }

        [XmlAttribute("flowid")]
        public string Flowid { get; set; }

        [XmlAttribute("key")]
        public int Key { get; set; }

        [XmlAttribute("text")]
        public string Text { get; set; }

        [XmlAttribute("tokenref")]
        public string Tokenref { get; set; }

        [XmlAttribute("pattern")]
        public int Pattern { get; set; }

        [XmlAttribute("image")]
        public string Image { get; set; }

        [XmlAttribute("template")]
        public string Template { get; set; }

        [XmlAttribute("rwkeys")]
        public string Rwkeys { get; set; }

        [XmlAttribute("defaultrwkey")]
        public string Defaultrwkey { get; set; }

        [XmlAttribute("uri")]
        public string Uri { get; set; }

        [XmlAttribute("defaultflow")]
        public string Defaultflow { get; set; }

        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }

        [XmlIgnore]
        public string Des { get; set; }

        [XmlElement("description")]
        public XmlCDataSection Description
        {
            get
            {
                var doc = new XmlDocument();
                return doc.CreateCDataSection(Des);
            }
            set
            {
                Des = value?.Value;
            }
        }
    }
}
