namespace ServiceContract.drarolia.InputChiZhou.Data {
    using System.Xml.Serialization;

#pragma warning disable 1591

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class SjMx {
        
        private string xhField;
        
        private string mcField;
        
        private decimal qfjsField;
        
        private string jsjcField;
        
        private decimal flField;
        
        private decimal jeField;
        
        private SjMxFyxlb fyxlbField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xh {
            get {
                return this.xhField;
            }
            set {
                this.xhField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Mc {
            get {
                return this.mcField;
            }
            set {
                this.mcField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Qfjs {
            get {
                return this.qfjsField;
            }
            set {
                this.qfjsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Jsjc {
            get {
                return this.jsjcField;
            }
            set {
                this.jsjcField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Fl {
            get {
                return this.flField;
            }
            set {
                this.flField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Je {
            get {
                return this.jeField;
            }
            set {
                this.jeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public SjMxFyxlb Fyxlb {
            get {
                return this.fyxlbField;
            }
            set {
                this.fyxlbField = value;
            }
        }
    }

#pragma warning restore 1591
}
