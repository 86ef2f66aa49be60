namespace ServiceContract.drarolia.InputSSWC.XmlHelper {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 建筑工程分类表 {
        
        private System.Collections.Generic.List<object> itemsField;
        
        private string 序号Field;
        
        private string 名称Field;
        
        private decimal 合计Field;
        
        private decimal 合计下限Field;
        
        private decimal 合计上限Field;
        
        private string 备注Field;
        
        [System.Xml.Serialization.XmlElementAttribute("建筑工程分类表", typeof(建筑工程分类表))]
        [System.Xml.Serialization.XmlElementAttribute("建筑工程清单表", typeof(建筑工程清单表))]
        public System.Collections.Generic.List<object> Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 序号 {
            get {
                return this.序号Field;
            }
            set {
                this.序号Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 名称 {
            get {
                return this.名称Field;
            }
            set {
                this.名称Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 合计 {
            get {
                return this.合计Field;
            }
            set {
                this.合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 合计下限 {
            get {
                return this.合计下限Field;
            }
            set {
                this.合计下限Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 合计上限 {
            get {
                return this.合计上限Field;
            }
            set {
                this.合计上限Field = value;
            }
        }
        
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
