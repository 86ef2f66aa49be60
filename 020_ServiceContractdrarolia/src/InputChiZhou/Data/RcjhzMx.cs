namespace ServiceContract.drarolia.InputChiZhou.Data {

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class RcjhzMx {
        
        private System.Collections.Generic.List<RcjZcMx> rcjZcField;
        
        private string rcjIdField;
        
        private string rcjBmField;
        
        private string mcField;
        
        private string ggxhField;
        
        private string dwField;
        
        private decimal slField;
        
        private decimal djField;
        
        private decimal xxjField;
        
        private decimal hjField;
        
        private decimal xHjField;
        
        private string cdField;
        
        private string gycsField;
        
        private string jhfsField;
        
        private string sdddField;
        
        private string bzField;
        
        private RcjhzMxRcjlb rcjlbField;
        
        private bool jgbzField;
        
        private bool zyclbzField;
        
        private bool zgjbzField;
        
        private bool isChaiFenField;
        
        private RcjhzMxRcjlbMx rcjlbMxField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("RcjZcMx", typeof(RcjZcMx), IsNullable=false)]
        public System.Collections.Generic.List<RcjZcMx> RcjZc {
            get {
                return this.rcjZcField;
            }
            set {
                this.rcjZcField = value;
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
        public decimal Xxj {
            get {
                return this.xxjField;
            }
            set {
                this.xxjField = value;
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
        public decimal XHj {
            get {
                return this.xHjField;
            }
            set {
                this.xHjField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Cd {
            get {
                return this.cdField;
            }
            set {
                this.cdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Gycs {
            get {
                return this.gycsField;
            }
            set {
                this.gycsField = value;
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
        public string Bz {
            get {
                return this.bzField;
            }
            set {
                this.bzField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public RcjhzMxRcjlb Rcjlb {
            get {
                return this.rcjlbField;
            }
            set {
                this.rcjlbField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Jgbz {
            get {
                return this.jgbzField;
            }
            set {
                this.jgbzField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Zyclbz {
            get {
                return this.zyclbzField;
            }
            set {
                this.zyclbzField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Zgjbz {
            get {
                return this.zgjbzField;
            }
            set {
                this.zgjbzField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsChaiFen {
            get {
                return this.isChaiFenField;
            }
            set {
                this.isChaiFenField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public RcjhzMxRcjlbMx RcjlbMx {
            get {
                return this.rcjlbMxField;
            }
            set {
                this.rcjlbMxField = value;
            }
        }
    }

}
