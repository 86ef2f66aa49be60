namespace ServiceContract.drarolia.InputChiZhou.Highway.Data
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class 造价汇总明细
    {
        private string 序号Field;

        private string 章次Field;

        private string 名称Field;

        private decimal 金额Field;

        private 造价汇总明细类别 类别Field;

        private string 备注Field;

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
        public string 章次
        {
            get
            {
                return 章次Field;
            }
            set
            {
                章次Field = value;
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

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public 造价汇总明细类别 类别
        {
            get
            {
                return 类别Field;
            }
            set
            {
                类别Field = value;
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
    }
}
