namespace ServiceContract.drarolia.InputSSWC.XmlHelper {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class 项目数据信息 {
        
        private System.Collections.Generic.List<工程造价汇总表明细> 工程造价汇总表Field;

        private System.Collections.Generic.List<人材机汇总明细表> 人材机汇总Field;
        
        private System.Collections.Generic.List<标段工程> 标段工程Field;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("工程造价汇总表明细", IsNullable=false)]
        public System.Collections.Generic.List<工程造价汇总表明细> 工程造价汇总表 {
            get {
                return this.工程造价汇总表Field;
            }
            set {
                this.工程造价汇总表Field = value;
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
        [System.Xml.Serialization.XmlElementAttribute("标段工程")]
        public System.Collections.Generic.List<标段工程> 标段工程 {
            get {
                return this.标段工程Field;
            }
            set {
                this.标段工程Field = value;
            }
        }
    }
}
