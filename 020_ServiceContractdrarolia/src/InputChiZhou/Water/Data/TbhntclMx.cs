using System.Xml.Serialization;

namespace ServiceContract.drarolia.InputChiZhou.Water.Data
{
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class TbhntclMx
    {

        private string rcjIdField;

        private string xhField;

        private string gcbwField;

        private string hntdjField;

        private string sndjField;

        private string jpField;
        private string shbField;

        private decimal snslField;

        private decimal shslField;

        private decimal sslField;

        private decimal scslField;

        private decimal wjjslField;

        private decimal chslField;

        private decimal djField;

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
        public string Gcbw
        {
            get
            {
                return this.gcbwField;
            }
            set
            {
                this.gcbwField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Hntdj
        {
            get
            {
                return this.hntdjField;
            }
            set
            {
                this.hntdjField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Sndj
        {
            get
            {
                return this.sndjField;
            }
            set
            {
                this.sndjField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Jp
        {
            get
            {
                return this.jpField;
            }
            set
            {
                this.jpField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Shb
        {
            get
            {
                return this.shbField;
            }
            set
            {
                this.shbField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public decimal Snsl
        {
            get
            {
                return this.snslField;
            }
            set
            {
                this.snslField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Shsl
        {
            get
            {
                return this.shslField;
            }
            set
            {
                this.shslField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Ssl
        {
            get
            {
                return this.sslField;
            }
            set
            {
                this.sslField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Scsl
        {
            get
            {
                return this.scslField;
            }
            set
            {
                this.scslField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Wjjsl
        {
            get
            {
                return this.wjjslField;
            }
            set
            {
                this.wjjslField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Chsl
        {
            get
            {
                return this.chslField;
            }
            set
            {
                this.chslField = value;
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
