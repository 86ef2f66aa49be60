namespace ServiceContract.drarolia.InputSSWC.XmlHelper {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class 混凝土砂浆配合比组成表明细 {
        
        private string 水泥Field;
        
        private string 砂Field;
        
        private string 石Field;
        
        private string 水Field;
        
        private string 外加剂Field;
        
        private string 掺合料Field;
        
        private string 水泥价差Field;
        
        private string 砂价差Field;
        
        private string 石价差Field;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 水泥 {
            get {
                return this.水泥Field;
            }
            set {
                this.水泥Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 砂 {
            get {
                return this.砂Field;
            }
            set {
                this.砂Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 石 {
            get {
                return this.石Field;
            }
            set {
                this.石Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 水 {
            get {
                return this.水Field;
            }
            set {
                this.水Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 外加剂 {
            get {
                return this.外加剂Field;
            }
            set {
                this.外加剂Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 掺合料 {
            get {
                return this.掺合料Field;
            }
            set {
                this.掺合料Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 水泥价差 {
            get {
                return this.水泥价差Field;
            }
            set {
                this.水泥价差Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 砂价差 {
            get {
                return this.砂价差Field;
            }
            set {
                this.砂价差Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 石价差 {
            get {
                return this.石价差Field;
            }
            set {
                this.石价差Field = value;
            }
        }
    }
}
