namespace ServiceContract.drarolia.InputChiZhou.Data {
    using System.Xml.Serialization;

#pragma warning disable 1591

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class JrgBt {
        
        private System.Collections.Generic.List<JrgMx> jrgMxField;
        
        private string xhField;
        
        private string mcField;
        
        private decimal jeField;
        
        private JrgBtLB lbField;
        
        [System.Xml.Serialization.XmlElementAttribute("JrgMx")]
        public System.Collections.Generic.List<JrgMx> JrgMx {
            get {
                return this.jrgMxField;
            }
            set {
                this.jrgMxField = value;
            }
        }
        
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
        public decimal Je {
            get {
                return this.jeField;
            }
            set {
                this.jeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public JrgBtLB Lb {
            get {
                return this.lbField;
            }
            set {
                this.lbField = value;
            }
        }
    }

#pragma warning restore 1591
}
