namespace ServiceContract.drarolia.InputChiZhou.Highway.Data
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class 计日工信息标题
    {
        private System.Collections.Generic.List<计日工信息明细> 计日工信息明细Field = new System.Collections.Generic.List<计日工信息明细>();

        private string 序号Field;

        private string 名称Field;

        private 计日工信息标题数据类型 数据类型Field;

        private decimal 合价Field;

        [System.Xml.Serialization.XmlElementAttribute("计日工信息明细")]
        public System.Collections.Generic.List<计日工信息明细> 计日工信息明细
        {
            get
            {
                return 计日工信息明细Field;
            }
            set
            {
                计日工信息明细Field = value;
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
        public string 名称
        {
            get
            {
                return 名称Field;
            }
            set
            {
                名称Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public 计日工信息标题数据类型 数据类型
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
    }
}
