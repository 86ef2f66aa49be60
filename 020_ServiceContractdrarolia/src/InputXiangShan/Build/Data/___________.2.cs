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
    public class 分部分项综合单价分析表
    {
        private List<分部分项综合单价工料机分析表> 分部分项综合单价工料机分析表Field;

        private List<分部分项综合单价分析表> 分部分项综合单价分析表1Field;

        private string 编码Field;

        private string 名称Field;

        private string 单位Field;

        private decimal 数量Field;

        private decimal 单价Field;

        private decimal 合价Field;

        private decimal 人工费Field;

        private decimal 材料费Field;

        private decimal 机械费Field;

        private decimal 管理费Field;

        private decimal 利润Field;

        private decimal 组织措施Field;

        private decimal 安全文明施工费Field;

        private decimal 税金Field;

        private decimal 规费Field;

        private decimal 人工费合价Field;

        private decimal 机械费合价Field;

        private string 备注Field;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("分部分项综合单价工料机分析表")]
        public List<分部分项综合单价工料机分析表> 分部分项综合单价工料机分析表
        {
            get
            {
                return this.分部分项综合单价工料机分析表Field;
            }
            set
            {
                this.分部分项综合单价工料机分析表Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("分部分项综合单价分析表")]
        public List<分部分项综合单价分析表> 分部分项综合单价分析表1
        {
            get
            {
                return this.分部分项综合单价分析表1Field;
            }
            set
            {
                this.分部分项综合单价分析表1Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编码
        {
            get
            {
                return this.编码Field;
            }
            set
            {
                this.编码Field = value;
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
        public decimal 人工费
        {
            get
            {
                return this.人工费Field;
            }
            set
            {
                this.人工费Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 材料费
        {
            get
            {
                return this.材料费Field;
            }
            set
            {
                this.材料费Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 机械费
        {
            get
            {
                return this.机械费Field;
            }
            set
            {
                this.机械费Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 管理费
        {
            get
            {
                return this.管理费Field;
            }
            set
            {
                this.管理费Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 利润
        {
            get
            {
                return this.利润Field;
            }
            set
            {
                this.利润Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 组织措施
        {
            get
            {
                return this.组织措施Field;
            }
            set
            {
                this.组织措施Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 安全文明施工费
        {
            get
            {
                return this.安全文明施工费Field;
            }
            set
            {
                this.安全文明施工费Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 税金
        {
            get
            {
                return this.税金Field;
            }
            set
            {
                this.税金Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 规费
        {
            get
            {
                return this.规费Field;
            }
            set
            {
                this.规费Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 人工费合价
        {
            get
            {
                return this.人工费合价Field;
            }
            set
            {
                this.人工费合价Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 机械费合价
        {
            get
            {
                return this.机械费合价Field;
            }
            set
            {
                this.机械费合价Field = value;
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
