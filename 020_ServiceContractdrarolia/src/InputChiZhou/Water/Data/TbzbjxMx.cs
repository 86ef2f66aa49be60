using System.Xml.Serialization;

namespace ServiceContract.drarolia.InputChiZhou.Water.Data
{
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class TbzbjxMx
    {

        private string rcjIdField;

        private string xhField;

        private string jxMcField;

        private string ggxhField;

        private decimal zjfField;

        private decimal wxfField;

        private decimal acfField;

        private decimal xj1Field;

        private decimal rgfField;

        private decimal cyfField;

        private decimal qyfField;

        private decimal dfField;

        private decimal ffField;

        private decimal sfField;

        private decimal mfField;

        private decimal qtfField;

        private decimal xj2Field;

        private decimal hjField;

        private string bzField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RcjId
        {
            get
            {
                return this.rcjIdField;
            }
            set
            {
                this.rcjIdField = value;
            }
        }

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
        public string JxMc
        {
            get
            {
                return this.jxMcField;
            }
            set
            {
                this.jxMcField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Ggxh
        {
            get
            {
                return this.ggxhField;
            }
            set
            {
                this.ggxhField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Zjf
        {
            get
            {
                return this.zjfField;
            }
            set
            {
                this.zjfField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Wxf
        {
            get
            {
                return this.wxfField;
            }
            set
            {
                this.wxfField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Acf
        {
            get
            {
                return this.acfField;
            }
            set
            {
                this.acfField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Xj1
        {
            get
            {
                return this.xj1Field;
            }
            set
            {
                this.xj1Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Rgf
        {
            get
            {
                return this.rgfField;
            }
            set
            {
                this.rgfField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Cyf
        {
            get
            {
                return this.cyfField;
            }
            set
            {
                this.cyfField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Qyf
        {
            get
            {
                return this.qyfField;
            }
            set
            {
                this.qyfField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Df
        {
            get
            {
                return this.dfField;
            }
            set
            {
                this.dfField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Ff
        {
            get
            {
                return this.ffField;
            }
            set
            {
                this.ffField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Sf
        {
            get
            {
                return this.sfField;
            }
            set
            {
                this.sfField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Mf
        {
            get
            {
                return this.mfField;
            }
            set
            {
                this.mfField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Qtf
        {
            get
            {
                return this.qtfField;
            }
            set
            {
                this.qtfField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Xj2
        {
            get
            {
                return this.xj2Field;
            }
            set
            {
                this.xj2Field = value;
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
