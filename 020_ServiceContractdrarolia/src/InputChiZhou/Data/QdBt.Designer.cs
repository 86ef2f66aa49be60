namespace ServiceContract.drarolia.InputChiZhou.Data {
    using System.Xml.Serialization;

#pragma warning disable 1591

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class QdBt {
        
        private System.Collections.Generic.List<Qdmx> qdmxField;
        
        private string bmField;
        
        private string mcField;
        
        private decimal jeField;
        
        private decimal zgjField;
        
        private string bzField;
        
        [System.Xml.Serialization.XmlElementAttribute("Qdmx")]
        public System.Collections.Generic.List<Qdmx> Qdmx {
            get {
                return this.qdmxField;
            }
            set {
                this.qdmxField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Bm {
            get {
                return this.bmField;
            }
            set {
                this.bmField = value;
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
        public decimal Zgj {
            get {
                return this.zgjField;
            }
            set {
                this.zgjField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Bz {
            get {
                return this.bzField;
            }
            set {
                this.bzField = value;
            }
        }
    }

#pragma warning restore 1591
}
