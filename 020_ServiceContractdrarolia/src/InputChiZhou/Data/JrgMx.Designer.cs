namespace ServiceContract.drarolia.InputChiZhou.Data {
    using System.Xml.Serialization;

#pragma warning disable 1591

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class JrgMx {
        
        private string xhField;
        
        private string mcField;
        
        private string dwField;
        
        private decimal zdslField;
        
        private decimal zhdjField;
        
        private decimal zhhjField;
        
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
        public string Dw {
            get {
                return this.dwField;
            }
            set {
                this.dwField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Zdsl {
            get {
                return this.zdslField;
            }
            set {
                this.zdslField = value;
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
        public decimal Zhhj {
            get {
                return this.zhhjField;
            }
            set {
                this.zhhjField = value;
            }
        }
    }

#pragma warning restore 1591
}
