using System.Xml.Serialization;

namespace ServiceContract.drarolia.InputChiZhou.Water.Data
{
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class ZjfjMx
    {

        private string xhField;

        private string xmbmField;

        private string mcField;

        private string dwField;

        private decimal slField;

        private decimal djField;

        private decimal hjField;

        private ZjfjMxZylb zylbField;

        private string smField;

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
        public string Xmbm
        {
            get
            {
                return this.xmbmField;
            }
            set
            {
                this.xmbmField = value;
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
        public decimal Sl
        {
            get
            {
                return this.slField;
            }
            set
            {
                this.slField = value;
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
        public decimal Hj
        {
            get
            {
                return this.hjField;
            }
            set
            {
                this.hjField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ZjfjMxZylb Zylb
        {
            get
            {
                return this.zylbField;
            }
            set
            {
                this.zylbField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Sm
        {
            get
            {
                return this.smField;
            }
            set
            {
                this.smField = value;
            }
        }
    }
}
