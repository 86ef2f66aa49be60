namespace ServiceContract.drarolia.InputSSWC.XmlHelper {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 造价汇总表标题 {
        
        private System.Collections.Generic.List<object> itemsField;
        
        private string 序号Field;
        
        private string 项目名称Field;
        
        private string 单位Field;

        private decimal 合价Field;
        
        private string 备注Field;
        
        [System.Xml.Serialization.XmlElementAttribute("造价汇总表明细", typeof(造价汇总表明细))]
        [System.Xml.Serialization.XmlElementAttribute("造价汇总表标题", typeof(造价汇总表标题))]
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
        public string 项目名称 {
            get {
                return this.项目名称Field;
            }
            set {
                this.项目名称Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 单位 {
            get {
                return this.单位Field;
            }
            set {
                this.单位Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 合价 {
            get {
                return this.合价Field;
            }
            set {
                this.合价Field = value;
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

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 造价汇总表明细 {
        
        private string 序号Field;
        
        private string 项目名称Field;
        
        private string 单位Field;

        private decimal 合价Field;
        
        private string 备注Field;
        
        private int 类别Field;
        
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
        public string 项目名称 {
            get {
                return this.项目名称Field;
            }
            set {
                this.项目名称Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 单位 {
            get {
                return this.单位Field;
            }
            set {
                this.单位Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 合价 {
            get {
                return this.合价Field;
            }
            set {
                this.合价Field = value;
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
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 类别 {
            get {
                return this.类别Field;
            }
            set {
                this.类别Field = value;
            }
        }
    }
}
