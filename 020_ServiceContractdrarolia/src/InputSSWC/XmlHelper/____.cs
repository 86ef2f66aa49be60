namespace ServiceContract.drarolia.InputSSWC.XmlHelper {
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class 标段工程 {
        
        private System.Collections.Generic.List<费税率汇总明细表> 费税率汇总表Field;
        
        private 分类分项 分类分项Field;
        
        private 施工临时工程 施工临时工程Field;
        
        private 其他项目表 其他项目表Field;
        
        private 零星工作项目表 零星工作项目表Field;
        
        private 造价汇总表 造价汇总表Field;
        
        private 工料机分析表 工料机分析表Field;
        
        private string 标段名称Field;
        
        private decimal 金额Field;
        
        private string 唯一标识GuidField;

        [System.Xml.Serialization.XmlIgnore]
        public long ID { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("费税率汇总明细表", IsNullable=false)]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Collections.Generic.List<费税率汇总明细表> 费税率汇总表 {
            get {
                return this.费税率汇总表Field;
            }
            set {
                this.费税率汇总表Field = value;
            }
        }
        
        /// <remarks/>
        public 分类分项 分类分项 {
            get {
                return this.分类分项Field;
            }
            set {
                this.分类分项Field = value;
            }
        }
        
        /// <remarks/>
        public 施工临时工程 施工临时工程 {
            get {
                return this.施工临时工程Field;
            }
            set {
                this.施工临时工程Field = value;
            }
        }
        
        /// <remarks/>
        public 其他项目表 其他项目表 {
            get {
                return this.其他项目表Field;
            }
            set {
                this.其他项目表Field = value;
            }
        }
        
        /// <remarks/>
        public 零星工作项目表 零星工作项目表 {
            get {
                return this.零星工作项目表Field;
            }
            set {
                this.零星工作项目表Field = value;
            }
        }
        
        /// <remarks/>
        public 造价汇总表 造价汇总表 {
            get {
                return this.造价汇总表Field;
            }
            set {
                this.造价汇总表Field = value;
            }
        }
        
        /// <remarks/>
        public 工料机分析表 工料机分析表 {
            get {
                return this.工料机分析表Field;
            }
            set {
                this.工料机分析表Field = value;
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
