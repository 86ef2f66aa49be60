namespace ServiceContract.drarolia.InputZheJiang.HighWay21.Data {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 计日工信息标题 {
        
        private System.Collections.Generic.List<计日工信息明细> 计日工信息明细Field;
        
        private string 序号Field;
        
        private string 名称Field;
        
        private 计日工信息标题数据类型 数据类型Field;
        
        private decimal 合价Field;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("计日工信息明细")]
        public System.Collections.Generic.List<计日工信息明细> 计日工信息明细 {
            get {
                return this.计日工信息明细Field;
            }
            set {
                this.计日工信息明细Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 序号 {
            get {
                return this.序号Field;
            }
            set {
                this.序号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 名称 {
            get {
                return this.名称Field;
            }
            set {
                this.名称Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public 计日工信息标题数据类型 数据类型 {
            get {
                return this.数据类型Field;
            }
            set {
                this.数据类型Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 合价 {
            get {
                return this.合价Field;
            }
            set {
                this.合价Field = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 计日工信息明细 {
        
        private string 编号Field;
        
        private string 名称Field;
        
        private 计日工信息明细数据类型 数据类型Field;
        
        private string 单位Field;
        
        private decimal 暂定数量Field;
        
        private decimal 单价Field;
        
        private decimal 合价Field;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编号 {
            get {
                return this.编号Field;
            }
            set {
                this.编号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 名称 {
            get {
                return this.名称Field;
            }
            set {
                this.名称Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public 计日工信息明细数据类型 数据类型 {
            get {
                return this.数据类型Field;
            }
            set {
                this.数据类型Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 单位 {
            get {
                return this.单位Field;
            }
            set {
                this.单位Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 暂定数量 {
            get {
                return this.暂定数量Field;
            }
            set {
                this.暂定数量Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 单价 {
            get {
                return this.单价Field;
            }
            set {
                this.单价Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 合价 {
            get {
                return this.合价Field;
            }
            set {
                this.合价Field = value;
            }
        }
    }
}
