namespace ServiceContract.drarolia.InputSSWC.XmlHelper {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 工料机分析表 {
        
        private System.Collections.Generic.List<人材机汇总明细表> 人材机汇总Field;
        
        private System.Collections.Generic.List<主要材料明细表> 主要材料Field;
        
        private 施工机械台班 施工机械台班Field;
        
        private 混凝土砂浆配合比 混凝土砂浆配合比Field;
        
        private System.Collections.Generic.List<招标人供应材料表明细> 招标人供应材料表Field;
        
        private System.Collections.Generic.List<招标人提供施工设施表明细> 招标人提供施工设施表Field;
        
        private 电风水砂石料信息表 电风水砂石料信息表Field;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("人材机汇总明细表", IsNullable=false)]
        public System.Collections.Generic.List<人材机汇总明细表> 人材机汇总 {
            get {
                return this.人材机汇总Field;
            }
            set {
                this.人材机汇总Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("主要材料明细表", IsNullable=false)]
        public System.Collections.Generic.List<主要材料明细表> 主要材料 {
            get {
                return this.主要材料Field;
            }
            set {
                this.主要材料Field = value;
            }
        }
        
        public 施工机械台班 施工机械台班 {
            get {
                return this.施工机械台班Field;
            }
            set {
                this.施工机械台班Field = value;
            }
        }
        
        public 混凝土砂浆配合比 混凝土砂浆配合比 {
            get {
                return this.混凝土砂浆配合比Field;
            }
            set {
                this.混凝土砂浆配合比Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("招标人供应材料表明细", IsNullable=false)]
        public System.Collections.Generic.List<招标人供应材料表明细> 招标人供应材料表 {
            get {
                return this.招标人供应材料表Field;
            }
            set {
                this.招标人供应材料表Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("招标人提供施工设施表明细", IsNullable=false)]
        public System.Collections.Generic.List<招标人提供施工设施表明细> 招标人提供施工设施表 {
            get {
                return this.招标人提供施工设施表Field;
            }
            set {
                this.招标人提供施工设施表Field = value;
            }
        }
        
        public 电风水砂石料信息表 电风水砂石料信息表 {
            get {
                return this.电风水砂石料信息表Field;
            }
            set {
                this.电风水砂石料信息表Field = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 主要材料明细表 {
        
        private string 序号Field;
        
        private string 编号Field;
        
        private string 名称Field;
        
        private string 规格型号Field;

        private string 单位Field;

        private decimal 数量Field;

        private decimal 单价Field;

        private decimal 限价Field;

        private decimal 补差Field;
        
        private int 类别Field;
        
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
        public string 编号 {
            get {
                return this.编号Field;
            }
            set {
                this.编号Field = value;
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
        public string 规格型号 {
            get {
                return this.规格型号Field;
            }
            set {
                this.规格型号Field = value;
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
        public decimal 数量 {
            get {
                return this.数量Field;
            }
            set {
                this.数量Field = value;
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
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 限价 {
            get {
                return this.限价Field;
            }
            set {
                this.限价Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 补差 {
            get {
                return this.补差Field;
            }
            set {
                this.补差Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 类别 {
            get {
                return this.类别Field;
            }
            set {
                this.类别Field = value;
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
    public partial class 施工机械组成表明细 {
        
        private string 人工Field;
        
        private string 汽油Field;
        
        private string 柴油Field;
        
        private string 电Field;
        
        private string 风Field;
        
        private string 水Field;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 人工 {
            get {
                return this.人工Field;
            }
            set {
                this.人工Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 汽油 {
            get {
                return this.汽油Field;
            }
            set {
                this.汽油Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 柴油 {
            get {
                return this.柴油Field;
            }
            set {
                this.柴油Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 电 {
            get {
                return this.电Field;
            }
            set {
                this.电Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 风 {
            get {
                return this.风Field;
            }
            set {
                this.风Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 水 {
            get {
                return this.水Field;
            }
            set {
                this.水Field = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 施工机械台班表明细 {
        
        private string 序号Field;
        
        private string 机械编码Field;
        
        private string 机械名称Field;
        
        private string 型号规格Field;

        private decimal 基本折旧费Field;

        private bool 基本折旧费FieldSpecified;

        private decimal 大修理费Field;

        private bool 大修理费FieldSpecified;

        private decimal 经常性修理费Field;

        private bool 经常性修理费FieldSpecified;

        private decimal 安装拆卸费Field;

        private bool 安装拆卸费FieldSpecified;

        private decimal 一类费用Field;

        private decimal 人工费用Field;

        private bool 人工费用FieldSpecified;

        private decimal 汽油费用Field;

        private bool 汽油费用FieldSpecified;

        private decimal 柴油费用Field;

        private bool 柴油费用FieldSpecified;

        private decimal 电费用Field;

        private bool 电费用FieldSpecified;

        private decimal 风费用Field;

        private bool 风费用FieldSpecified;

        private decimal 水费用Field;

        private bool 水费用FieldSpecified;

        private decimal 二类费用Field;

        private decimal 合计Field;

        private decimal 机械补差Field;

        private bool 机械补差FieldSpecified;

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
        public string 机械编码 {
            get {
                return this.机械编码Field;
            }
            set {
                this.机械编码Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 机械名称 {
            get {
                return this.机械名称Field;
            }
            set {
                this.机械名称Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 型号规格 {
            get {
                return this.型号规格Field;
            }
            set {
                this.型号规格Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 基本折旧费 {
            get {
                return this.基本折旧费Field;
            }
            set {
                this.基本折旧费Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 基本折旧费Specified {
            get {
                return this.基本折旧费FieldSpecified;
            }
            set {
                this.基本折旧费FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 大修理费 {
            get {
                return this.大修理费Field;
            }
            set {
                this.大修理费Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 大修理费Specified {
            get {
                return this.大修理费FieldSpecified;
            }
            set {
                this.大修理费FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 经常性修理费 {
            get {
                return this.经常性修理费Field;
            }
            set {
                this.经常性修理费Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 经常性修理费Specified {
            get {
                return this.经常性修理费FieldSpecified;
            }
            set {
                this.经常性修理费FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 安装拆卸费 {
            get {
                return this.安装拆卸费Field;
            }
            set {
                this.安装拆卸费Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 安装拆卸费Specified {
            get {
                return this.安装拆卸费FieldSpecified;
            }
            set {
                this.安装拆卸费FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 一类费用 {
            get {
                return this.一类费用Field;
            }
            set {
                this.一类费用Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 人工费用 {
            get {
                return this.人工费用Field;
            }
            set {
                this.人工费用Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 人工费用Specified {
            get {
                return this.人工费用FieldSpecified;
            }
            set {
                this.人工费用FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 汽油费用 {
            get {
                return this.汽油费用Field;
            }
            set {
                this.汽油费用Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 汽油费用Specified {
            get {
                return this.汽油费用FieldSpecified;
            }
            set {
                this.汽油费用FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 柴油费用 {
            get {
                return this.柴油费用Field;
            }
            set {
                this.柴油费用Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 柴油费用Specified {
            get {
                return this.柴油费用FieldSpecified;
            }
            set {
                this.柴油费用FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 电费用 {
            get {
                return this.电费用Field;
            }
            set {
                this.电费用Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 电费用Specified {
            get {
                return this.电费用FieldSpecified;
            }
            set {
                this.电费用FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 风费用 {
            get {
                return this.风费用Field;
            }
            set {
                this.风费用Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 风费用Specified {
            get {
                return this.风费用FieldSpecified;
            }
            set {
                this.风费用FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 水费用 {
            get {
                return this.水费用Field;
            }
            set {
                this.水费用Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 水费用Specified {
            get {
                return this.水费用FieldSpecified;
            }
            set {
                this.水费用FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 二类费用 {
            get {
                return this.二类费用Field;
            }
            set {
                this.二类费用Field = value;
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
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 机械补差 {
            get {
                return this.机械补差Field;
            }
            set {
                this.机械补差Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 机械补差Specified {
            get {
                return this.机械补差FieldSpecified;
            }
            set {
                this.机械补差FieldSpecified = value;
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
