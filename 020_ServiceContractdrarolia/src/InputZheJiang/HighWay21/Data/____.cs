using System.Xml.Serialization;

namespace ServiceContract.drarolia.InputZheJiang.HighWay21.Data
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class 招标信息
    {

        private string 招标人Field;

        private string 招标法定代表人或其授权人Field;

        private string 编制人Field;

        private string 编制人资格证号Field;

        private string 编制日期Field;

        private string 招标代理机构Field;
        private string 招标范围Field;

        private string 总工期日历天Field;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标人
        {
            get
            {
                return this.招标人Field;
            }
            set
            {
                this.招标人Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标法定代表人或其授权人
        {
            get
            {
                return this.招标法定代表人或其授权人Field;
            }
            set
            {
                this.招标法定代表人或其授权人Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制人
        {
            get
            {
                return this.编制人Field;
            }
            set
            {
                this.编制人Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制人资格证号
        {
            get
            {
                return this.编制人资格证号Field;
            }
            set
            {
                this.编制人资格证号Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制日期
        {
            get
            {
                return this.编制日期Field;
            }
            set
            {
                this.编制日期Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标代理机构
        {
            get
            {
                return this.招标代理机构Field;
            }
            set
            {
                this.招标代理机构Field = value;
            }
        }
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标范围
        {
            get
            {
                return this.招标范围Field;
            }
            set
            {
                this.招标范围Field = value;
            }
        }
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 总工期日历天
        {
            get
            {
                return this.总工期日历天Field;
            }
            set
            {
                this.总工期日历天Field = value;
            }
        }
    }
}
