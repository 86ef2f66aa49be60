using System.Xml.Serialization;

namespace ServiceContract.drarolia.InputChiZhou.Water.Data
{
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class QtxmMx
    {

        private string xhField;

        private string xmMcField;

        private string dwField;

        private decimal jeField;

        private string bzField;

        private QtxmMxXmlb xmlbField;

        private QtxmMxCch cchField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xh
        {
            get
            {
                return this.xhField;
            }
            set
            {
                this.xhField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string XmMc
        {
            get
            {
                return this.xmMcField;
            }
            set
            {
                this.xmMcField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Dw
        {
            get
            {
                return this.dwField;
            }
            set
            {
                this.dwField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Je
        {
            get
            {
                return this.jeField;
            }
            set
            {
                this.jeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Bz
        {
            get
            {
                return this.bzField;
            }
            set
            {
                this.bzField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public QtxmMxXmlb Xmlb
        {
            get
            {
                return this.xmlbField;
            }
            set
            {
                this.xmlbField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public QtxmMxCch Cch
        {
            get
            {
                return this.cchField;
            }
            set
            {
                this.cchField = value;
            }
        }
    }
}
