namespace ServiceContract.drarolia.InputChiZhou.Data {
    using System.Xml.Serialization;

#pragma warning disable 1591

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class QdxdezjMx {
        
        private System.Collections.Generic.List<QdxdercjhlMx> qdxdercjhlField;
        
        private string debmField;
        
        private string deGuidField;
        
        private string ysDebmField;
        
        private string dekbzField;
        
        private string mcField;
        
        private string dwField;
        
        private decimal slField;
        
        private decimal djField;
        
        private decimal rgfField;
        
        private decimal zcfField;
        
        private decimal sbfField;
        
        private decimal fcfField;
        
        private decimal clfField;
        
        private decimal jxfField;
        
        private decimal rgjjField;
        
        private decimal zcjjField;
        
        private decimal sbjjField;
        
        private decimal fcjjField;
        
        private decimal cljjField;
        
        private decimal jxjjField;
        
        private decimal zhfField;
        
        private decimal glfField;
        
        private decimal lrField;
        
        private decimal hjField;
        
        private decimal glfflField;
        
        private decimal lrflField;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("QdxdercjhlMx", IsNullable=false)]
        public System.Collections.Generic.List<QdxdercjhlMx> Qdxdercjhl {
            get {
                return this.qdxdercjhlField;
            }
            set {
                this.qdxdercjhlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Debm {
            get {
                return this.debmField;
            }
            set {
                this.debmField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DeGuid {
            get {
                return this.deGuidField;
            }
            set {
                this.deGuidField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string YsDebm {
            get {
                return this.ysDebmField;
            }
            set {
                this.ysDebmField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Dekbz {
            get {
                return this.dekbzField;
            }
            set {
                this.dekbzField = value;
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
        public decimal Rgf {
            get {
                return this.rgfField;
            }
            set {
                this.rgfField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Zcf {
            get {
                return this.zcfField;
            }
            set {
                this.zcfField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Sbf {
            get {
                return this.sbfField;
            }
            set {
                this.sbfField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Fcf {
            get {
                return this.fcfField;
            }
            set {
                this.fcfField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Clf {
            get {
                return this.clfField;
            }
            set {
                this.clfField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Jxf {
            get {
                return this.jxfField;
            }
            set {
                this.jxfField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Rgjj {
            get {
                return this.rgjjField;
            }
            set {
                this.rgjjField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Zcjj {
            get {
                return this.zcjjField;
            }
            set {
                this.zcjjField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Sbjj {
            get {
                return this.sbjjField;
            }
            set {
                this.sbjjField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Fcjj {
            get {
                return this.fcjjField;
            }
            set {
                this.fcjjField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Cljj {
            get {
                return this.cljjField;
            }
            set {
                this.cljjField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Jxjj {
            get {
                return this.jxjjField;
            }
            set {
                this.jxjjField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Zhf {
            get {
                return this.zhfField;
            }
            set {
                this.zhfField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Glf {
            get {
                return this.glfField;
            }
            set {
                this.glfField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Lr {
            get {
                return this.lrField;
            }
            set {
                this.lrField = value;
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
        public decimal Glffl {
            get {
                return this.glfflField;
            }
            set {
                this.glfflField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Lrfl {
            get {
                return this.lrflField;
            }
            set {
                this.lrflField = value;
            }
        }
    }

#pragma warning restore 1591
}
