namespace ServiceContract.drarolia.InputSSWC.XmlHelper {
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class 水利项目信息表 {
        
        private string 项目编号Field;
        
        private string 项目名称Field;
        
        private string 合同编号Field;
        
        private string 工程地市Field;
        
        private string 工程县区Field;
        
        private string 工程地点Field;
        
        private int 清单类型Field;
        
        private int 计价依据Field;
        
        private int 文件类型Field;
        
        private int 工程性质Field;
        
        private int 工程类别Field;
        
        private int 计税方式Field;
        
        private string 数据校验码Field;
        
        private string 编制说明内容Field;
        
        private string 软件名称及版本Field;
        
        private string 唯一标识GuidField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 项目编号 {
            get {
                return this.项目编号Field;
            }
            set {
                this.项目编号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 项目名称 {
            get {
                return this.项目名称Field;
            }
            set {
                this.项目名称Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 合同编号 {
            get {
                return this.合同编号Field;
            }
            set {
                this.合同编号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 工程地市 {
            get {
                return this.工程地市Field;
            }
            set {
                this.工程地市Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 工程县区 {
            get {
                return this.工程县区Field;
            }
            set {
                this.工程县区Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 工程地点 {
            get {
                return this.工程地点Field;
            }
            set {
                this.工程地点Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 清单类型 {
            get {
                return this.清单类型Field;
            }
            set {
                this.清单类型Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 计价依据 {
            get {
                return this.计价依据Field;
            }
            set {
                this.计价依据Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 文件类型 {
            get {
                return this.文件类型Field;
            }
            set {
                this.文件类型Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 工程性质 {
            get {
                return this.工程性质Field;
            }
            set {
                this.工程性质Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 工程类别 {
            get {
                return this.工程类别Field;
            }
            set {
                this.工程类别Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 计税方式 {
            get {
                return this.计税方式Field;
            }
            set {
                this.计税方式Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 数据校验码 {
            get {
                return this.数据校验码Field;
            }
            set {
                this.数据校验码Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制说明内容 {
            get {
                return this.编制说明内容Field;
            }
            set {
                this.编制说明内容Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 软件名称及版本 {
            get {
                return this.软件名称及版本Field;
            }
            set {
                this.软件名称及版本Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("唯一标识-Guid")]
        public string 唯一标识Guid {
            get {
                return this.唯一标识GuidField;
            }
            set {
                this.唯一标识GuidField = value;
            }
        }
    }
}
