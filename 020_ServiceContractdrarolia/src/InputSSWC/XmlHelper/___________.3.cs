namespace ServiceContract.drarolia.InputSSWC.XmlHelper {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class 混凝土砂浆配合比表明细 {
        
        private string 序号Field;
        
        private string 配比编码Field;
        
        private string 砼砂浆强度等级Field;
        
        private string 水泥强度等级Field;
        
        private string 级配Field;
        
        private string 水灰比Field;
        
        private decimal 水泥数量Field;
        
        private bool 水泥数量FieldSpecified;
        
        private decimal 砂数量Field;
        
        private bool 砂数量FieldSpecified;
        
        private decimal 石数量Field;
        
        private bool 石数量FieldSpecified;
        
        private decimal 水数量Field;
        
        private bool 水数量FieldSpecified;
        
        private decimal 外加剂数量Field;
        
        private bool 外加剂数量FieldSpecified;
        
        private decimal 掺合料数量Field;
        
        private bool 掺合料数量FieldSpecified;
        
        private decimal 单价Field;
        
        private decimal 配比补差Field;
        
        private bool 配比补差FieldSpecified;
        
        private string 备注Field;
        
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
        public string 配比编码 {
            get {
                return this.配比编码Field;
            }
            set {
                this.配比编码Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 砼砂浆强度等级 {
            get {
                return this.砼砂浆强度等级Field;
            }
            set {
                this.砼砂浆强度等级Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 水泥强度等级 {
            get {
                return this.水泥强度等级Field;
            }
            set {
                this.水泥强度等级Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 级配 {
            get {
                return this.级配Field;
            }
            set {
                this.级配Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 水灰比 {
            get {
                return this.水灰比Field;
            }
            set {
                this.水灰比Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 水泥数量 {
            get {
                return this.水泥数量Field;
            }
            set {
                this.水泥数量Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 水泥数量Specified {
            get {
                return this.水泥数量FieldSpecified;
            }
            set {
                this.水泥数量FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 砂数量 {
            get {
                return this.砂数量Field;
            }
            set {
                this.砂数量Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 砂数量Specified {
            get {
                return this.砂数量FieldSpecified;
            }
            set {
                this.砂数量FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 石数量 {
            get {
                return this.石数量Field;
            }
            set {
                this.石数量Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 石数量Specified {
            get {
                return this.石数量FieldSpecified;
            }
            set {
                this.石数量FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 水数量 {
            get {
                return this.水数量Field;
            }
            set {
                this.水数量Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 水数量Specified {
            get {
                return this.水数量FieldSpecified;
            }
            set {
                this.水数量FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 外加剂数量 {
            get {
                return this.外加剂数量Field;
            }
            set {
                this.外加剂数量Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 外加剂数量Specified {
            get {
                return this.外加剂数量FieldSpecified;
            }
            set {
                this.外加剂数量FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 掺合料数量 {
            get {
                return this.掺合料数量Field;
            }
            set {
                this.掺合料数量Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 掺合料数量Specified {
            get {
                return this.掺合料数量FieldSpecified;
            }
            set {
                this.掺合料数量FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 单价 {
            get {
                return this.单价Field;
            }
            set {
                this.单价Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 配比补差 {
            get {
                return this.配比补差Field;
            }
            set {
                this.配比补差Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 配比补差Specified {
            get {
                return this.配比补差FieldSpecified;
            }
            set {
                this.配比补差FieldSpecified = value;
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
