namespace ServiceContract.drarolia.InputChiZhou.Highway.Data
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class 定额人材机含量明细
    {

        private string 人材机标识Field;

        private decimal 人材机含量Field;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 人材机标识
        {
            get
            {
                return 人材机标识Field;
            }
            set
            {
                人材机标识Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 人材机含量
        {
            get
            {
                return 人材机含量Field;
            }
            set
            {
                人材机含量Field = value;
            }
        }
    }
}
