namespace ServiceContract.drarolia.InputChiZhou.Highway.Data
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class 工程量清单明细
    {
        private System.Collections.Generic.List<object> itemsField = new System.Collections.Generic.List<object>();

        private string 序号Field;

        private string 清单章节号Field;

        private string 子目号Field;

        private string 子目名称Field;

        private string 单位Field;

        private decimal 数量Field;

        private decimal 单价Field;

        private decimal 合价Field;

        private string 备注Field;

        private 工程量清单明细数据类型 数据类型Field;

        private decimal 人工费Field;

        private decimal 主材费Field;

        private decimal 辅材费Field;

        private decimal 机械使用费Field;

        private decimal 设备费Field;

        private decimal 措施费1Field;

        private decimal 措施费2Field;

        private decimal 企业管理费Field;

        private decimal 规费Field;

        private decimal 利润Field;

        private decimal 税金Field;

        [System.Xml.Serialization.XmlElementAttribute("定额信息表", typeof(定额信息表))]
        [System.Xml.Serialization.XmlElementAttribute("工程量清单明细", typeof(工程量清单明细))]
        public System.Collections.Generic.List<object> Items
        {
            get
            {
                return itemsField;
            }
            set
            {
                itemsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 序号
        {
            get
            {
                return 序号Field;
            }
            set
            {
                序号Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 清单章节号
        {
            get
            {
                return 清单章节号Field;
            }
            set
            {
                清单章节号Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 子目号
        {
            get
            {
                return 子目号Field;
            }
            set
            {
                子目号Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 子目名称
        {
            get
            {
                return 子目名称Field;
            }
            set
            {
                子目名称Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 单位
        {
            get
            {
                return 单位Field;
            }
            set
            {
                单位Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 数量
        {
            get
            {
                return 数量Field;
            }
            set
            {
                数量Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 单价
        {
            get
            {
                return 单价Field;
            }
            set
            {
                单价Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 合价
        {
            get
            {
                return 合价Field;
            }
            set
            {
                合价Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 备注
        {
            get
            {
                return 备注Field;
            }
            set
            {
                备注Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public 工程量清单明细数据类型 数据类型
        {
            get
            {
                return 数据类型Field;
            }
            set
            {
                数据类型Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 人工费
        {
            get
            {
                return 人工费Field;
            }
            set
            {
                人工费Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 主材费
        {
            get
            {
                return 主材费Field;
            }
            set
            {
                主材费Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 辅材费
        {
            get
            {
                return 辅材费Field;
            }
            set
            {
                辅材费Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 机械使用费
        {
            get
            {
                return 机械使用费Field;
            }
            set
            {
                机械使用费Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 设备费
        {
            get
            {
                return 设备费Field;
            }
            set
            {
                设备费Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 措施费1
        {
            get
            {
                return 措施费1Field;
            }
            set
            {
                措施费1Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 措施费2
        {
            get
            {
                return 措施费2Field;
            }
            set
            {
                措施费2Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 企业管理费
        {
            get
            {
                return 企业管理费Field;
            }
            set
            {
                企业管理费Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 规费
        {
            get
            {
                return 规费Field;
            }
            set
            {
                规费Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 利润
        {
            get
            {
                return 利润Field;
            }
            set
            {
                利润Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 税金
        {
            get
            {
                return 税金Field;
            }
            set
            {
                税金Field = value;
            }
        }
    }
}
