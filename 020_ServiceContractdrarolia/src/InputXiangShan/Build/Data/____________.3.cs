using System;
using System.Collections.Generic;

namespace ServiceContract.drarolia.InputXiangShan.Build.Data
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class 分部分项工程量清单表标题
    {

        private List<object> itemsField;

        private string 序号Field;

        private string 名称Field;

        private decimal 合价Field;

        private decimal 暂估价合计Field;

        private bool 暂估价合计FieldSpecified;

        private string 备注Field;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("分部分项工程量清单表标题", typeof(分部分项工程量清单表标题))]
        [System.Xml.Serialization.XmlElementAttribute("分部分项工程量清单表记录", typeof(分部分项工程量清单表记录))]
        public List<object> Items
        {
            get
            {
                return this.itemsField;
            }
            set
            {
                this.itemsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 序号
        {
            get
            {
                return this.序号Field;
            }
            set
            {
                this.序号Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 名称
        {
            get
            {
                return this.名称Field;
            }
            set
            {
                this.名称Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 合价
        {
            get
            {
                return this.合价Field;
            }
            set
            {
                this.合价Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 暂估价合计
        {
            get
            {
                return this.暂估价合计Field;
            }
            set
            {
                this.暂估价合计Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 暂估价合计Specified
        {
            get
            {
                return this.暂估价合计FieldSpecified;
            }
            set
            {
                this.暂估价合计FieldSpecified = value;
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
