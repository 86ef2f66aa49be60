namespace ServiceContract.drarolia.InputChiZhou.Highway.Data {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class 工程信息 {
        
        private string 项目编号Field;
        
        private string 项目名称Field;
        
        private string 建设单位Field;
        
        private string 起始桩号Field;
        
        private string 终点桩号Field;
        
        private string 建设地址Field;
        
        private string 项目概况Field;
        
        private 工程信息建设性质 建设性质Field;
        
        private 工程信息专业划分 专业划分Field;
        
        private string 道路里程Field;
        
        private string 设计单位Field;
        
        private 工程信息计税方式 计税方式Field;
        
        private 工程信息文件类型 文件类型Field;
        
        private string 标准版本号Field;
        
        private string gUIDField;
        
        public 工程信息() {
            this.标准版本号Field = "1.0";
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 项目编号 {
            get {
                return this.项目编号Field;
            }
            set {
                this.项目编号Field = value;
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
        public string 建设单位 {
            get {
                return this.建设单位Field;
            }
            set {
                this.建设单位Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 起始桩号 {
            get {
                return this.起始桩号Field;
            }
            set {
                this.起始桩号Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 终点桩号 {
            get {
                return this.终点桩号Field;
            }
            set {
                this.终点桩号Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 建设地址 {
            get {
                return this.建设地址Field;
            }
            set {
                this.建设地址Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 项目概况 {
            get {
                return this.项目概况Field;
            }
            set {
                this.项目概况Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public 工程信息建设性质 建设性质 {
            get {
                return this.建设性质Field;
            }
            set {
                this.建设性质Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public 工程信息专业划分 专业划分 {
            get {
                return this.专业划分Field;
            }
            set {
                this.专业划分Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string 道路里程 {
            get {
                return this.道路里程Field;
            }
            set {
                this.道路里程Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 设计单位 {
            get {
                return this.设计单位Field;
            }
            set {
                this.设计单位Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public 工程信息计税方式 计税方式 {
            get {
                return this.计税方式Field;
            }
            set {
                this.计税方式Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public 工程信息文件类型 文件类型 {
            get {
                return this.文件类型Field;
            }
            set {
                this.文件类型Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("1.0")]
        public string 标准版本号 {
            get {
                return this.标准版本号Field;
            }
            set {
                this.标准版本号Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string GUID {
            get {
                return this.gUIDField;
            }
            set {
                this.gUIDField = value;
            }
        }
    }
}
