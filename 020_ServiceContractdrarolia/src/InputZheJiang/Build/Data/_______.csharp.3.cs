namespace ServiceContract.drarolia.InputZheJiang.Build.Data
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 专业工程信息表 {
        
        private string 专业工程代码Field;
        
        private string 专业工程名称Field;
        
        private decimal 专业工程金额Field;
        
        private int 专业类型Field;
        
        private decimal 建筑面积或其他专业指标Field;
        
        private bool 建筑面积或其他专业指标FieldSpecified;
        
        private string 备注Field;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 专业工程代码 {
            get {
                return this.专业工程代码Field;
            }
            set {
                this.专业工程代码Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 专业工程名称 {
            get {
                return this.专业工程名称Field;
            }
            set {
                this.专业工程名称Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 专业工程金额 {
            get {
                return this.专业工程金额Field;
            }
            set {
                this.专业工程金额Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 专业类型 {
            get {
                return this.专业类型Field;
            }
            set {
                this.专业类型Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 建筑面积或其他专业指标 {
            get {
                return this.建筑面积或其他专业指标Field;
            }
            set {
                this.建筑面积或其他专业指标Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 建筑面积或其他专业指标Specified {
            get {
                return this.建筑面积或其他专业指标FieldSpecified;
            }
            set {
                this.建筑面积或其他专业指标FieldSpecified = value;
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
