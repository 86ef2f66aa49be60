using System;

namespace ServiceContract.drarolia.InputXiangShan.Build.Data
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class 工程项目费用汇总表记录
    {
        private string 序号Field;

        private string 费用名称Field;

        private string 费用计算式Field;

        private decimal 费率Field;

        private decimal 金额Field;

        private int 费用类别Field;

        private string 备注Field;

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
        public string 费用名称
        {
            get
            {
                return this.费用名称Field;
            }
            set
            {
                this.费用名称Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 费用计算式
        {
            get
            {
                return this.费用计算式Field;
            }
            set
            {
                this.费用计算式Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 费率
        {
            get
            {
                return this.费率Field;
            }
            set
            {
                this.费率Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 金额
        {
            get
            {
                return this.金额Field;
            }
            set
            {
                this.金额Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 费用类别
        {
            get
            {
                return this.费用类别Field;
            }
            set
            {
                this.费用类别Field = value;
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
