namespace ServiceContract.drarolia.InputSSWC.XmlHelper {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class 费税率汇总明细表 {
        
        private string 序号Field;
        
        private string 取费类别Field;
        
        private decimal 措施费率Field;
        
        private decimal 规费率Field;
        
        private decimal 管理费率Field;
        
        private decimal 利润率Field;
        
        private decimal 税率Field;

        private string 备注Field;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 序号 {
            get {
                return this.序号Field;
            }
            set {
                this.序号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 取费类别 {
            get {
                return this.取费类别Field;
            }
            set {
                this.取费类别Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 措施费率 {
            get {
                return this.措施费率Field;
            }
            set {
                this.措施费率Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 规费率 {
            get {
                return this.规费率Field;
            }
            set {
                this.规费率Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 管理费率 {
            get {
                return this.管理费率Field;
            }
            set {
                this.管理费率Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 利润率 {
            get {
                return this.利润率Field;
            }
            set {
                this.利润率Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 税率 {
            get {
                return this.税率Field;
            }
            set {
                this.税率Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 备注 {
            get {
                return this.备注Field;
            }
            set {
                this.备注Field = value;
            }
        }
    }
}
