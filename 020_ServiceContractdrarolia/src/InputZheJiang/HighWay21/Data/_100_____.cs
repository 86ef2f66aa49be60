namespace ServiceContract.drarolia.InputZheJiang.HighWay21.Data {
    using System.Xml.Serialization;
    using System.Collections.Generic;
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 第100章汇总明细 {
        
        private System.Collections.Generic.List<第100章汇总明细> 第100章汇总明细1Field;
        
        private string 序号Field;
        
        private 第100章汇总明细清单章节 清单章节Field;
        
        private string 子目长编号Field;
        
        private string 子目号Field;
        
        private string 子目名称Field;
        
        private string 单位Field;
        
        private decimal 数量Field;
        
        private decimal 单价Field;
        
        private decimal 合价Field;
        
        private string 备注Field;
        
        private 第100章汇总明细数据类型 数据类型Field;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("第100章汇总明细")]
        public System.Collections.Generic.List<第100章汇总明细> 第100章汇总明细1 {
            get {
                return this.第100章汇总明细1Field;
            }
            set {
                this.第100章汇总明细1Field = value;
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
        public 第100章汇总明细清单章节 清单章节 {
            get {
                return this.清单章节Field;
            }
            set {
                this.清单章节Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 子目长编号 {
            get {
                return this.子目长编号Field;
            }
            set {
                this.子目长编号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 子目号 {
            get {
                return this.子目号Field;
            }
            set {
                this.子目号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 子目名称 {
            get {
                return this.子目名称Field;
            }
            set {
                this.子目名称Field = value;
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
        public decimal 数量 {
            get {
                return this.数量Field;
            }
            set {
                this.数量Field = value;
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public 第100章汇总明细数据类型 数据类型 {
            get {
                return this.数据类型Field;
            }
            set {
                this.数据类型Field = value;
            }
        }
    }
}
