namespace ServiceContract.drarolia.InputZheJiang.Build.Data {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class 其他项目清单表标题 {
        
        private System.Collections.Generic.List<object> itemsField;
        
        private string 序号Field;
        
        private string 名称Field;
        
        private decimal 金额Field;
        
        private 其他项目清单表标题类别 类别Field;
        
        [System.Xml.Serialization.XmlElementAttribute("其他项目清单表标题", typeof(其他项目清单表标题))]
        [System.Xml.Serialization.XmlElementAttribute("其他项目清单表记录", typeof(其他项目清单表记录))]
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
        public decimal 金额 {
            get {
                return this.金额Field;
            }
            set {
                this.金额Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public 其他项目清单表标题类别 类别 {
            get {
                return this.类别Field;
            }
            set {
                this.类别Field = value;
            }
        }
    }
}
