namespace ServiceContract.drarolia.InputChiZhou.Data {
    using System.Xml.Serialization;

#pragma warning disable 1591

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class ClzgMx {
        
        private string xhField;
        
        private string rcjIdField;
        
        private string clbhField;
        
        private string mcField;
        
        private string ggxhField;
        
        private string dwField;
        
        private decimal slField;
        
        private decimal djField;
        
        private decimal hjField;
        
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
        public string RcjId {
            get {
                return this.rcjIdField;
            }
            set {
                this.rcjIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Clbh {
            get {
                return this.clbhField;
            }
            set {
                this.clbhField = value;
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
        public string Ggxh {
            get {
                return this.ggxhField;
            }
            set {
                this.ggxhField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Dw {
            get {
                return this.dwField;
            }
            set {
                this.dwField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Sl {
            get {
                return this.slField;
            }
            set {
                this.slField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Dj {
            get {
                return this.djField;
            }
            set {
                this.djField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Hj {
            get {
                return this.hjField;
            }
            set {
                this.hjField = value;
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
