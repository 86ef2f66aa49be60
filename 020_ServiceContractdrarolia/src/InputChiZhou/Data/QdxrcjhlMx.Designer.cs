namespace ServiceContract.drarolia.InputChiZhou.Data {
    using System.Xml.Serialization;

#pragma warning disable 1591

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class QdxrcjhlMx {
        
        private string rcjIdField;
        
        private decimal rcjhlField;
        
        private decimal rcjhjField;
        
        private bool zgjbzField;
        
        private bool zcbzField;
        
        private bool sbbzField;
        
        private bool zyclbzField;
        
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
        public decimal Rcjhj {
            get {
                return this.rcjhjField;
            }
            set {
                this.rcjhjField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Zgjbz {
            get {
                return this.zgjbzField;
            }
            set {
                this.zgjbzField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Zcbz {
            get {
                return this.zcbzField;
            }
            set {
                this.zcbzField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Sbbz {
            get {
                return this.sbbzField;
            }
            set {
                this.sbbzField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Zyclbz {
            get {
                return this.zyclbzField;
            }
            set {
                this.zyclbzField = value;
            }
        }
    }

#pragma warning restore 1591
}
