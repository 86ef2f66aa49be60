namespace ServiceContract.drarolia.InputZheJiang.HighWay21.Data {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 公路标段工程 {
        
        private System.Collections.Generic.List<工程量清单明细> 工程量清单表Field;
        
        private System.Collections.Generic.List<计日工信息标题> 计日工信息表Field;
        
        private System.Collections.Generic.List<造价汇总明细> 造价汇总表Field;
        
        private System.Collections.Generic.List<人材机汇总明细表> 人材机汇总Field;
        
        private string 序号Field;
        
        private string 标段名称Field;
        
        private decimal 金额Field;
        
        private string 唯一标识GuidField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("工程量清单明细", IsNullable=false)]
        public System.Collections.Generic.List<工程量清单明细> 工程量清单表 {
            get {
                return this.工程量清单表Field;
            }
            set {
                this.工程量清单表Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("计日工信息标题", IsNullable=false)]
        public System.Collections.Generic.List<计日工信息标题> 计日工信息表 {
            get {
                return this.计日工信息表Field;
            }
            set {
                this.计日工信息表Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("造价汇总明细", IsNullable=false)]
        public System.Collections.Generic.List<造价汇总明细> 造价汇总表 {
            get {
                return this.造价汇总表Field;
            }
            set {
                this.造价汇总表Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("人材机汇总明细表", IsNullable=false)]
        public System.Collections.Generic.List<人材机汇总明细表> 人材机汇总 {
            get {
                return this.人材机汇总Field;
            }
            set {
                this.人材机汇总Field = value;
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
        public string 标段名称 {
            get {
                return this.标段名称Field;
            }
            set {
                this.标段名称Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 金额 {
            get {
                return this.金额Field;
            }
            set {
                this.金额Field = value;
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
