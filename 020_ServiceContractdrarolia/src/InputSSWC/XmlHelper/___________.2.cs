namespace ServiceContract.drarolia.InputSSWC.XmlHelper {
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 金属结构设备及安装工程 {
        
        private System.Collections.Generic.List<金属结构设备及安装工程分类表> 金属结构设备及安装工程分类表Field;
        
        private string 序号Field;
        
        private string 名称Field;
        
        private decimal 安装费合计Field;
        
        private decimal 设备费合计Field;
        
        private string 备注Field;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("金属结构设备及安装工程分类表")]
        public System.Collections.Generic.List<金属结构设备及安装工程分类表> 金属结构设备及安装工程分类表 {
            get {
                return this.金属结构设备及安装工程分类表Field;
            }
            set {
                this.金属结构设备及安装工程分类表Field = value;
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
        public decimal 安装费合计 {
            get {
                return this.安装费合计Field;
            }
            set {
                this.安装费合计Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 设备费合计 {
            get {
                return this.设备费合计Field;
            }
            set {
                this.设备费合计Field = value;
            }
        }
        
        /// <remarks/>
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
