namespace ServiceContract.drarolia.InputChiZhou.Highway.Data
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class 公路标段工程
    {
        private System.Collections.Generic.List<工程量清单明细> 工程量清单表Field = new System.Collections.Generic.List<工程量清单明细>();

        private System.Collections.Generic.List<计日工信息标题> 计日工信息表Field = new System.Collections.Generic.List<计日工信息标题>();

        private System.Collections.Generic.List<造价汇总明细> 造价汇总表Field = new System.Collections.Generic.List<造价汇总明细>();

        private System.Collections.Generic.List<人材机汇总明细表> 人材机汇总Field = new System.Collections.Generic.List<人材机汇总明细表>();

        private string 序号Field;

        private string 标段名称Field;

        private decimal 金额Field;

        private string 唯一标识GuidField;

        [System.Xml.Serialization.XmlArrayItemAttribute("工程量清单明细", IsNullable = false)]
        public System.Collections.Generic.List<工程量清单明细> 工程量清单表
        {
            get
            {
                return 工程量清单表Field;
            }
            set
            {
                工程量清单表Field = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("计日工信息标题", IsNullable = false)]
        public System.Collections.Generic.List<计日工信息标题> 计日工信息表
        {
            get
            {
                return 计日工信息表Field;
            }
            set
            {
                计日工信息表Field = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("造价汇总明细", IsNullable = false)]
        public System.Collections.Generic.List<造价汇总明细> 造价汇总表
        {
            get
            {
                return 造价汇总表Field;
            }
            set
            {
                造价汇总表Field = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("人材机汇总明细表", IsNullable = false)]
        public System.Collections.Generic.List<人材机汇总明细表> 人材机汇总
        {
            get
            {
                return 人材机汇总Field;
            }
            set
            {
                人材机汇总Field = value;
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
        public string 标段名称
        {
            get
            {
                return 标段名称Field;
            }
            set
            {
                标段名称Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 金额
        {
            get
            {
                return 金额Field;
            }
            set
            {
                金额Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("唯一标识-Guid")]
        public string 唯一标识Guid
        {
            get
            {
                return 唯一标识GuidField;
            }
            set
            {
                唯一标识GuidField = value;
            }
        }
    }
}
