namespace ServiceContract.drarolia.InputChiZhou.Highway.Data
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class 计日工信息明细
    {

        private string 编号Field;

        private string 名称Field;

        private 计日工信息明细数据类型 数据类型Field;

        private string 单位Field;

        private decimal 暂定数量Field;

        private decimal 单价Field;

        private decimal 合价Field;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编号
        {
            get
            {
                return 编号Field;
            }
            set
            {
                编号Field = value;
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
        public 计日工信息明细数据类型 数据类型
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
        public decimal 暂定数量
        {
            get
            {
                return 暂定数量Field;
            }
            set
            {
                暂定数量Field = value;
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
    }
}
