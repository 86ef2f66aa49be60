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
    public class 分部分项工程量清单表记录
    {

        private List<分部分项综合单价分析表> 分部分项综合单价分析表Field;

        private List<分部分项综合单价工料机分析表> 分部分项综合单价工料机分析表Field;

        private string 序号Field;

        private string 项目编码Field;

        private string 项目名称Field;

        private string 项目特征Field;

        private string 规格型号Field;

        private string 苗高Field;

        private string 计量单位Field;

        private decimal 工程数量Field;

        private decimal 综合单价Field;

        private decimal 最低限价Field;

        private bool 最低限价FieldSpecified;

        private decimal 最高限价Field;

        private bool 最高限价FieldSpecified;

        private decimal 暂定单价Field;

        private bool 暂定单价FieldSpecified;

        private decimal 暂估合价Field;

        private bool 暂估合价FieldSpecified;

        private decimal 综合合价Field;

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

        private int 数据类型Field;

        private string 备注Field;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("分部分项综合单价分析表")]
        public List<分部分项综合单价分析表> 分部分项综合单价分析表
        {
            get
            {
                return this.分部分项综合单价分析表Field;
            }
            set
            {
                this.分部分项综合单价分析表Field = value;
            }
        }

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
        public string 项目编码
        {
            get
            {
                return this.项目编码Field;
            }
            set
            {
                this.项目编码Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 项目名称
        {
            get
            {
                return this.项目名称Field;
            }
            set
            {
                this.项目名称Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 项目特征
        {
            get
            {
                return this.项目特征Field;
            }
            set
            {
                this.项目特征Field = value;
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
        public string 苗高
        {
            get
            {
                return this.苗高Field;
            }
            set
            {
                this.苗高Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 计量单位
        {
            get
            {
                return this.计量单位Field;
            }
            set
            {
                this.计量单位Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 工程数量
        {
            get
            {
                return this.工程数量Field;
            }
            set
            {
                this.工程数量Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 综合单价
        {
            get
            {
                return this.综合单价Field;
            }
            set
            {
                this.综合单价Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 最低限价
        {
            get
            {
                return this.最低限价Field;
            }
            set
            {
                this.最低限价Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 最低限价Specified
        {
            get
            {
                return this.最低限价FieldSpecified;
            }
            set
            {
                this.最低限价FieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 最高限价
        {
            get
            {
                return this.最高限价Field;
            }
            set
            {
                this.最高限价Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 最高限价Specified
        {
            get
            {
                return this.最高限价FieldSpecified;
            }
            set
            {
                this.最高限价FieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 暂定单价
        {
            get
            {
                return this.暂定单价Field;
            }
            set
            {
                this.暂定单价Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 暂定单价Specified
        {
            get
            {
                return this.暂定单价FieldSpecified;
            }
            set
            {
                this.暂定单价FieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 暂估合价
        {
            get
            {
                return this.暂估合价Field;
            }
            set
            {
                this.暂估合价Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 暂估合价Specified
        {
            get
            {
                return this.暂估合价FieldSpecified;
            }
            set
            {
                this.暂估合价FieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 综合合价
        {
            get
            {
                return this.综合合价Field;
            }
            set
            {
                this.综合合价Field = value;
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
        public int 数据类型
        {
            get
            {
                return this.数据类型Field;
            }
            set
            {
                this.数据类型Field = value;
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
