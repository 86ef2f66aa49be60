using System.Collections.Generic;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.InputChiZhou.Water.Data
{
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class RcjhzMx
    {

        private List<PbZcMx> pbZcField;
        private string rcjIdField;

        private string rcjBmField;

        private string mcField;

        private string ggxhField;

        private string dwField;

        private decimal ysjField;

        private decimal djField;

        private decimal slField;

        private decimal hjField;

        private decimal rcjlbField;

        private bool jgbzField;

        private string bzField;

        [System.Xml.Serialization.XmlArrayItem("PbZcMx",IsNullable = false)]
        public List<PbZcMx> PbZc
        {
            get
            {
                return this.pbZcField;
            }
            set
            {
                this.pbZcField = value;
            }
        }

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
        public string RcjBm
        {
            get
            {
                return this.rcjBmField;
            }
            set
            {
                this.rcjBmField = value;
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
        public decimal Ysj
        {
            get
            {
                return this.ysjField;
            }
            set
            {
                this.ysjField = value;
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
        public decimal Rcjlb
        {
            get
            {
                return this.rcjlbField;
            }
            set
            {
                this.rcjlbField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Jgbz
        {
            get
            {
                return this.jgbzField;
            }
            set
            {
                this.jgbzField = value;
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
