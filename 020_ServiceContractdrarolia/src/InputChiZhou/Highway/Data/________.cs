namespace ServiceContract.drarolia.InputChiZhou.Highway.Data 
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 人材机汇总明细表
    {
        private string 人材机标识Field;

        private string 人材机编号Field;

        private string 人材机名称Field;

        private string 规格型号Field;

        private string 单位Field;

        private decimal 数量Field;

        private decimal 单价Field;

        private 人材机汇总明细表人材机类别 人材机类别Field;

        private 人材机汇总明细表是否主要材料 是否主要材料Field;

        private 人材机汇总明细表是否甲供 是否甲供Field;

        private 人材机汇总明细表是否暂估 是否暂估Field;

        private string 备注Field;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 人材机标识
        {
            get
            {
                return this.人材机标识Field;
            }
            set
            {
                this.人材机标识Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 人材机编号
        {
            get
            {
                return this.人材机编号Field;
            }
            set
            {
                this.人材机编号Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 人材机名称
        {
            get
            {
                return this.人材机名称Field;
            }
            set
            {
                this.人材机名称Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 规格型号
        {
            get
            {
                return this.规格型号Field;
            }
            set
            {
                this.规格型号Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 单位
        {
            get
            {
                return this.单位Field;
            }
            set
            {
                this.单位Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 数量
        {
            get
            {
                return this.数量Field;
            }
            set
            {
                this.数量Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 单价
        {
            get
            {
                return this.单价Field;
            }
            set
            {
                this.单价Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public 人材机汇总明细表人材机类别 人材机类别
        {
            get
            {
                return this.人材机类别Field;
            }
            set
            {
                this.人材机类别Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public 人材机汇总明细表是否主要材料 是否主要材料
        {
            get
            {
                return this.是否主要材料Field;
            }
            set
            {
                this.是否主要材料Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public 人材机汇总明细表是否甲供 是否甲供
        {
            get
            {
                return this.是否甲供Field;
            }
            set
            {
                this.是否甲供Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public 人材机汇总明细表是否暂估 是否暂估
        {
            get
            {
                return this.是否暂估Field;
            }
            set
            {
                this.是否暂估Field = value;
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
