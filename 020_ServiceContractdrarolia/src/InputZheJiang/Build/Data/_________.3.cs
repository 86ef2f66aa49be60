namespace ServiceContract.drarolia.InputZheJiang.Build.Data {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class 暂列金额明细表记录 {
        
        private string 序号Field;
        
        private string 名称Field;
        
        private string 计量单位Field;
        
        private string 金额计算式Field;
        
        private decimal 金额Field;
        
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
        public string 名称 {
            get {
                return this.名称Field;
            }
            set {
                this.名称Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 计量单位 {
            get {
                return this.计量单位Field;
            }
            set {
                this.计量单位Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 金额计算式 {
            get {
                return this.金额计算式Field;
            }
            set {
                this.金额计算式Field = value;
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
