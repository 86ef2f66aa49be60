namespace ServiceContract.drarolia.InputXiangShan.Build.Data {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 项目附加信息表记录 {
        
        private string 代号Field;
        
        private string 属性名Field;
        
        private string 属性值Field;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 代号 {
            get {
                return this.代号Field;
            }
            set {
                this.代号Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 属性名 {
            get {
                return this.属性名Field;
            }
            set {
                this.属性名Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 属性值 {
            get {
                return this.属性值Field;
            }
            set {
                this.属性值Field = value;
            }
        }
    }
}
