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
    public class 招标控制价
    {

        private string 招标人Field;

        private string 招标法定代表人或其授权人Field;

        private string 编制人Field;

        private string 编制人资格证号Field;

        private System.DateTime 编制日期Field;

        private string 编制说明Field;

        private string 复核人Field;

        private string 复核人资格证号Field;

        private System.DateTime 复核日期Field;

        private string 审核人Field;

        private string 审核人资格证号Field;

        private System.DateTime 审核日期Field;

        private decimal 控制价总价Field;

        private string 备注Field;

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
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "date")]
        public System.DateTime 编制日期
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
        public string 编制说明
        {
            get
            {
                return this.编制说明Field;
            }
            set
            {
                this.编制说明Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 复核人
        {
            get
            {
                return this.复核人Field;
            }
            set
            {
                this.复核人Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 复核人资格证号
        {
            get
            {
                return this.复核人资格证号Field;
            }
            set
            {
                this.复核人资格证号Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "date")]
        public System.DateTime 复核日期
        {
            get
            {
                return this.复核日期Field;
            }
            set
            {
                this.复核日期Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 审核人
        {
            get
            {
                return this.审核人Field;
            }
            set
            {
                this.审核人Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 审核人资格证号
        {
            get
            {
                return this.审核人资格证号Field;
            }
            set
            {
                this.审核人资格证号Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "date")]
        public System.DateTime 审核日期
        {
            get
            {
                return this.审核日期Field;
            }
            set
            {
                this.审核日期Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 控制价总价
        {
            get
            {
                return this.控制价总价Field;
            }
            set
            {
                this.控制价总价Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 备注
        {
            get
            {
                return this.备注Field;
            }
            set
            {
                this.备注Field = value;
            }
        }
    }

}
