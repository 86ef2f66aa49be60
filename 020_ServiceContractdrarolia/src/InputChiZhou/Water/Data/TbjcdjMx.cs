using System.Xml.Serialization;

namespace ServiceContract.drarolia.InputChiZhou.Water.Data
{
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class TbjcdjMx
    {

        private string xhField;

        private string clbmField;

        private string mcField;

        private string xhggField;

        private string dwField;

        private decimal djField;

        private string bzField;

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
        public string Clbm
        {
            get
            {
                return this.clbmField;
            }
            set
            {
                this.clbmField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Mc
        {
            get
            {
                return this.mcField;
            }
            set
            {
                this.mcField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xhgg
        {
            get
            {
                return this.xhggField;
            }
            set
            {
                this.xhggField = value;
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
        public decimal Dj
        {
            get
            {
                return this.djField;
            }
            set
            {
                this.djField = value;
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
    }
}
