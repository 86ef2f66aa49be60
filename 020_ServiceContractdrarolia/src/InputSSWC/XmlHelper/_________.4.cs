namespace ServiceContract.drarolia.InputSSWC.XmlHelper {
    using System.Xml.Serialization;
    using System.Collections.Generic;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class 电风水砂石料信息表 {
        
        private List<电单价组成明细表> 电单价计算表Field;
        
        private List<风单价组成明细表> 风单价计算表Field;
        
        private List<水单价组成明细表> 水单价计算表Field;
        
        private 砂石料单价 砂石料单价Field;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("电单价组成明细表", IsNullable=false)]
        public List<电单价组成明细表> 电单价计算表 {
            get {
                return this.电单价计算表Field;
            }
            set {
                this.电单价计算表Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("风单价组成明细表", IsNullable=false)]
        public List<风单价组成明细表> 风单价计算表 {
            get {
                return this.风单价计算表Field;
            }
            set {
                this.风单价计算表Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("水单价组成明细表", IsNullable=false)]
        public List<水单价组成明细表> 水单价计算表 {
            get {
                return this.水单价计算表Field;
            }
            set {
                this.水单价计算表Field = value;
            }
        }
        
        public 砂石料单价 砂石料单价 {
            get {
                return this.砂石料单价Field;
            }
            set {
                this.砂石料单价Field = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class 电单价组成明细表 {
        
        private string 序号Field;
        
        private string 项目名称Field;
        
        private string 单位Field;
        
        private string 计算公式Field;
        
        private decimal 金额Field;
        
        private bool 金额FieldSpecified;
        
        private string 备注Field;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 序号 {
            get {
                return this.序号Field;
            }
            set {
                this.序号Field = value;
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
        public string 单位 {
            get {
                return this.单位Field;
            }
            set {
                this.单位Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 计算公式 {
            get {
                return this.计算公式Field;
            }
            set {
                this.计算公式Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 金额 {
            get {
                return this.金额Field;
            }
            set {
                this.金额Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 金额Specified {
            get {
                return this.金额FieldSpecified;
            }
            set {
                this.金额FieldSpecified = value;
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class 风单价组成明细表 {
        
        private string 序号Field;
        
        private string 项目名称Field;
        
        private string 单位Field;
        
        private string 计算公式Field;
        
        private decimal 金额Field;
        
        private bool 金额FieldSpecified;
        
        private string 备注Field;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 序号 {
            get {
                return this.序号Field;
            }
            set {
                this.序号Field = value;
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
        public string 单位 {
            get {
                return this.单位Field;
            }
            set {
                this.单位Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 计算公式 {
            get {
                return this.计算公式Field;
            }
            set {
                this.计算公式Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 金额 {
            get {
                return this.金额Field;
            }
            set {
                this.金额Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 金额Specified {
            get {
                return this.金额FieldSpecified;
            }
            set {
                this.金额FieldSpecified = value;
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class 水单价组成明细表 {
        
        private string 序号Field;
        
        private string 项目名称Field;
        
        private string 单位Field;
        
        private string 计算公式Field;
        
        private decimal 金额Field;
        
        private bool 金额FieldSpecified;
        
        private string 备注Field;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 序号 {
            get {
                return this.序号Field;
            }
            set {
                this.序号Field = value;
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
        public string 单位 {
            get {
                return this.单位Field;
            }
            set {
                this.单位Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 计算公式 {
            get {
                return this.计算公式Field;
            }
            set {
                this.计算公式Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 金额 {
            get {
                return this.金额Field;
            }
            set {
                this.金额Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 金额Specified {
            get {
                return this.金额FieldSpecified;
            }
            set {
                this.金额FieldSpecified = value;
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class 砂石料工序单价列表明细 {
        
        private string 序号Field;
        
        private string 名称Field;
        
        private string 单价组成Field;
        
        private decimal 单价Field;
        
        private bool 单价FieldSpecified;
        
        private string 备注Field;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 序号 {
            get {
                return this.序号Field;
            }
            set {
                this.序号Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 名称 {
            get {
                return this.名称Field;
            }
            set {
                this.名称Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 单价组成 {
            get {
                return this.单价组成Field;
            }
            set {
                this.单价组成Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 单价 {
            get {
                return this.单价Field;
            }
            set {
                this.单价Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 单价Specified {
            get {
                return this.单价FieldSpecified;
            }
            set {
                this.单价FieldSpecified = value;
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class 砂石料单价计算表明细 {
        
        private string 序号Field;
        
        private string 名称Field;
        
        private string 单位Field;
        
        private string 计算公式Field;
        
        private decimal 单价Field;
        
        private bool 单价FieldSpecified;
        
        private decimal 系数Field;
        
        private bool 系数FieldSpecified;
        
        private decimal 合计Field;
        
        private bool 合计FieldSpecified;
        
        private string 备注Field;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 序号 {
            get {
                return this.序号Field;
            }
            set {
                this.序号Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 名称 {
            get {
                return this.名称Field;
            }
            set {
                this.名称Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 单位 {
            get {
                return this.单位Field;
            }
            set {
                this.单位Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 计算公式 {
            get {
                return this.计算公式Field;
            }
            set {
                this.计算公式Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 单价 {
            get {
                return this.单价Field;
            }
            set {
                this.单价Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 单价Specified {
            get {
                return this.单价FieldSpecified;
            }
            set {
                this.单价FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 系数 {
            get {
                return this.系数Field;
            }
            set {
                this.系数Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 系数Specified {
            get {
                return this.系数FieldSpecified;
            }
            set {
                this.系数FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 合计 {
            get {
                return this.合计Field;
            }
            set {
                this.合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 合计Specified {
            get {
                return this.合计FieldSpecified;
            }
            set {
                this.合计FieldSpecified = value;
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
