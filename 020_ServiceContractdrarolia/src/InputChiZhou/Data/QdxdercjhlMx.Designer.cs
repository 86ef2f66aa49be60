namespace ServiceContract.drarolia.InputChiZhou.Data {
    using System.Xml.Serialization;

#pragma warning disable 1591

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class QdxdercjhlMx {
        
        private string rcjIdField;
        
        private decimal rcjhlField;
        
        private decimal rcjDehjField;
        
        private decimal rcjhjField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RcjId {
            get {
                return this.rcjIdField;
            }
            set {
                this.rcjIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Rcjhl {
            get {
                return this.rcjhlField;
            }
            set {
                this.rcjhlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal RcjDehj {
            get {
                return this.rcjDehjField;
            }
            set {
                this.rcjDehjField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Rcjhj {
            get {
                return this.rcjhjField;
            }
            set {
                this.rcjhjField = value;
            }
        }
    }

#pragma warning restore 1591
}
