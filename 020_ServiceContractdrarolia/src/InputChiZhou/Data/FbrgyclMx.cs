namespace ServiceContract.drarolia.InputChiZhou.Data {

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class FbrgyclMx {
        
        private string xhField;
        
        private string rcjBmField;
        
        private string rcjIdField;
        
        private string mcField;
        
        private string ggxhField;
        
        private string jhfsField;
        
        private string sdddField;
        
        private string dwField;
        
        private decimal slField;
        
        private decimal djField;
        
        private decimal hjField;
        
        private string bzField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xh {
            get {
                return this.xhField;
            }
            set {
                this.xhField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RcjBm {
            get {
                return this.rcjBmField;
            }
            set {
                this.rcjBmField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RcjId {
            get {
                return this.rcjIdField;
            }
            set {
                this.rcjIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Mc {
            get {
                return this.mcField;
            }
            set {
                this.mcField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Ggxh {
            get {
                return this.ggxhField;
            }
            set {
                this.ggxhField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Jhfs {
            get {
                return this.jhfsField;
            }
            set {
                this.jhfsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Sddd {
            get {
                return this.sdddField;
            }
            set {
                this.sdddField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Dw {
            get {
                return this.dwField;
            }
            set {
                this.dwField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Sl {
            get {
                return this.slField;
            }
            set {
                this.slField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Dj {
            get {
                return this.djField;
            }
            set {
                this.djField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Hj {
            get {
                return this.hjField;
            }
            set {
                this.hjField = value;
            }
        }
        
        /// <remarks/>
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

}
