namespace ServiceContract.drarolia.InputChiZhou.Data {
    using System.Xml.Serialization;

#pragma warning disable 1591

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class ZygczgMx {
        
        private string xhField;
        
        private string mcField;
        
        private string gcnrField;
        
        private decimal jeField;
        
        private string bzField;
        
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
        public string Gcnr {
            get {
                return this.gcnrField;
            }
            set {
                this.gcnrField = value;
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
