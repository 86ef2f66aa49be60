namespace ServiceContract.drarolia.InputChiZhou.Data {
    using System.Xml.Serialization;

#pragma warning disable 1591

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class Qdmx {
        
        private System.Collections.Generic.List<QdxdezjMx> qdxdezjField;
        
        private System.Collections.Generic.List<QdxrcjhlMx> qdxrcjhlField;
        
        private string xhField;
        
        private string qdbmField;
        
        private string mcField;
        
        private string xmtzField;
        
        private string gcnrField;
        
        private string jsgzField;
        
        private string dwField;
        
        private decimal slField;
        
        private decimal zhdjField;
        
        private decimal rgfField;
        
        private decimal zcfField;
        
        private decimal sbfField;
        
        private decimal fcfField;
        
        private decimal clfField;
        
        private decimal jxfField;
        
        private decimal rgjjField;
        
        private decimal zcjjField;
        
        private decimal fcjjField;
        
        private decimal sbjjField;
        
        private decimal cljjField;
        
        private decimal jxjjField;
        
        private decimal zhfField;
        
        private decimal glfField;
        
        private decimal lrField;
        
        private decimal zhhjField;
        
        private decimal zgjField;
        
        private bool xpsbjField;
        
        private string bzField;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("QdxdezjMx", IsNullable=false)]
        public System.Collections.Generic.List<QdxdezjMx> Qdxdezj {
            get {
                return this.qdxdezjField;
            }
            set {
                this.qdxdezjField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("QdxrcjhlMx", IsNullable=false)]
        public System.Collections.Generic.List<QdxrcjhlMx> Qdxrcjhl {
            get {
                return this.qdxrcjhlField;
            }
            set {
                this.qdxrcjhlField = value;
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
        public string Qdbm {
            get {
                return this.qdbmField;
            }
            set {
                this.qdbmField = value;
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
        public string Xmtz {
            get {
                return this.xmtzField;
            }
            set {
                this.xmtzField = value;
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
        public string Jsgz {
            get {
                return this.jsgzField;
            }
            set {
                this.jsgzField = value;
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
        public decimal Zhdj {
            get {
                return this.zhdjField;
            }
            set {
                this.zhdjField = value;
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
        public decimal Fcjj {
            get {
                return this.fcjjField;
            }
            set {
                this.fcjjField = value;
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
        public decimal Zhhj {
            get {
                return this.zhhjField;
            }
            set {
                this.zhhjField = value;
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
        public bool Xpsbj {
            get {
                return this.xpsbjField;
            }
            set {
                this.xpsbjField = value;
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
