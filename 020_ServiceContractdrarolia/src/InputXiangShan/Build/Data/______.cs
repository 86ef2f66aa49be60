namespace ServiceContract.drarolia.InputXiangShan.Build.Data {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 项目数据信息 {
        
        private 整体工程信息表 整体工程信息表Field;
        
        private System.Collections.Generic.List<人材机汇总表记录> 人材机汇总表Field;
        
        private System.Collections.Generic.List<单位工程列表> 单位工程列表Field;
        
        public 整体工程信息表 整体工程信息表 {
            get {
                return this.整体工程信息表Field;
            }
            set {
                this.整体工程信息表Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("人材机汇总表记录", IsNullable=false)]
        public System.Collections.Generic.List<人材机汇总表记录> 人材机汇总表 {
            get {
                return this.人材机汇总表Field;
            }
            set {
                this.人材机汇总表Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("单位工程列表")]
        public System.Collections.Generic.List<单位工程列表> 单位工程列表 {
            get {
                return this.单位工程列表Field;
            }
            set {
                this.单位工程列表Field = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 整体工程信息表 {
        
        private System.Collections.Generic.List<单位工程信息表> 单位工程信息表Field;
        
        private decimal 分部分项工程费合计Field;
        
        private decimal 措施项目费合计Field;
        
        private decimal 组织措施费合计Field;
        
        private decimal 安全文明施工费合计Field;
        
        private decimal 技术措施费合计Field;
        
        private decimal 其他项目费合计Field;
        
        private decimal 暂列金额合计Field;
        
        private decimal 专业工程暂估价合计Field;
        
        private decimal 材料暂估价合计Field;
        
        private decimal 人工费合计Field;
        
        private decimal 材料费合计Field;
        
        private decimal 未计价材料费合计Field;
        
        private decimal 机械费合计Field;
        
        private decimal 管理费合计Field;
        
        private decimal 利润合计Field;
        
        private decimal 规费合计Field;
        
        private decimal 税金合计Field;
        
        [System.Xml.Serialization.XmlElementAttribute("单位工程信息表")]
        public System.Collections.Generic.List<单位工程信息表> 单位工程信息表 {
            get {
                return this.单位工程信息表Field;
            }
            set {
                this.单位工程信息表Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 分部分项工程费合计 {
            get {
                return this.分部分项工程费合计Field;
            }
            set {
                this.分部分项工程费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 措施项目费合计 {
            get {
                return this.措施项目费合计Field;
            }
            set {
                this.措施项目费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 组织措施费合计 {
            get {
                return this.组织措施费合计Field;
            }
            set {
                this.组织措施费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 安全文明施工费合计 {
            get {
                return this.安全文明施工费合计Field;
            }
            set {
                this.安全文明施工费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 技术措施费合计 {
            get {
                return this.技术措施费合计Field;
            }
            set {
                this.技术措施费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 其他项目费合计 {
            get {
                return this.其他项目费合计Field;
            }
            set {
                this.其他项目费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 暂列金额合计 {
            get {
                return this.暂列金额合计Field;
            }
            set {
                this.暂列金额合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 专业工程暂估价合计 {
            get {
                return this.专业工程暂估价合计Field;
            }
            set {
                this.专业工程暂估价合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 材料暂估价合计 {
            get {
                return this.材料暂估价合计Field;
            }
            set {
                this.材料暂估价合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 人工费合计 {
            get {
                return this.人工费合计Field;
            }
            set {
                this.人工费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 材料费合计 {
            get {
                return this.材料费合计Field;
            }
            set {
                this.材料费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 未计价材料费合计 {
            get {
                return this.未计价材料费合计Field;
            }
            set {
                this.未计价材料费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 机械费合计 {
            get {
                return this.机械费合计Field;
            }
            set {
                this.机械费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 管理费合计 {
            get {
                return this.管理费合计Field;
            }
            set {
                this.管理费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 利润合计 {
            get {
                return this.利润合计Field;
            }
            set {
                this.利润合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 规费合计 {
            get {
                return this.规费合计Field;
            }
            set {
                this.规费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 税金合计 {
            get {
                return this.税金合计Field;
            }
            set {
                this.税金合计Field = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 单位工程信息表 {
        
        private System.Collections.Generic.List<专业工程信息表> 专业工程信息表Field;
        
        private string 单位工程代码Field;
        
        private string 单位工程名称Field;
        
        private decimal 单位工程金额Field;
        
        private int 单位工程类型Field;
        
        private decimal 建筑面积或其他专业指标Field;
        
        private decimal 分部分项工程费合计Field;
        
        private decimal 措施项目费合计Field;
        
        private decimal 组织措施费合计Field;
        
        private decimal 安全文明施工费合计Field;
        
        private decimal 技术措施费合计Field;
        
        private decimal 其他项目费合计Field;
        
        private decimal 暂列金额合计Field;
        
        private decimal 专业工程暂估价合计Field;
        
        private decimal 材料暂估价合计Field;
        
        private decimal 人工费合计Field;
        
        private decimal 材料费合计Field;
        
        private decimal 机械费合计Field;
        
        private decimal 未计价材料费合计Field;
        
        private decimal 管理费合计Field;
        
        private decimal 利润合计Field;
        
        private decimal 规费合计Field;
        
        private decimal 税金合计Field;
        
        private string 备注Field;
        
        [System.Xml.Serialization.XmlElementAttribute("专业工程信息表")]
        public System.Collections.Generic.List<专业工程信息表> 专业工程信息表 {
            get {
                return this.专业工程信息表Field;
            }
            set {
                this.专业工程信息表Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 单位工程代码 {
            get {
                return this.单位工程代码Field;
            }
            set {
                this.单位工程代码Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 单位工程名称 {
            get {
                return this.单位工程名称Field;
            }
            set {
                this.单位工程名称Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 单位工程金额 {
            get {
                return this.单位工程金额Field;
            }
            set {
                this.单位工程金额Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 单位工程类型 {
            get {
                return this.单位工程类型Field;
            }
            set {
                this.单位工程类型Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 建筑面积或其他专业指标 {
            get {
                return this.建筑面积或其他专业指标Field;
            }
            set {
                this.建筑面积或其他专业指标Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 分部分项工程费合计 {
            get {
                return this.分部分项工程费合计Field;
            }
            set {
                this.分部分项工程费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 措施项目费合计 {
            get {
                return this.措施项目费合计Field;
            }
            set {
                this.措施项目费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 组织措施费合计 {
            get {
                return this.组织措施费合计Field;
            }
            set {
                this.组织措施费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 安全文明施工费合计 {
            get {
                return this.安全文明施工费合计Field;
            }
            set {
                this.安全文明施工费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 技术措施费合计 {
            get {
                return this.技术措施费合计Field;
            }
            set {
                this.技术措施费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 其他项目费合计 {
            get {
                return this.其他项目费合计Field;
            }
            set {
                this.其他项目费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 暂列金额合计 {
            get {
                return this.暂列金额合计Field;
            }
            set {
                this.暂列金额合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 专业工程暂估价合计 {
            get {
                return this.专业工程暂估价合计Field;
            }
            set {
                this.专业工程暂估价合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 材料暂估价合计 {
            get {
                return this.材料暂估价合计Field;
            }
            set {
                this.材料暂估价合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 人工费合计 {
            get {
                return this.人工费合计Field;
            }
            set {
                this.人工费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 材料费合计 {
            get {
                return this.材料费合计Field;
            }
            set {
                this.材料费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 机械费合计 {
            get {
                return this.机械费合计Field;
            }
            set {
                this.机械费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 未计价材料费合计 {
            get {
                return this.未计价材料费合计Field;
            }
            set {
                this.未计价材料费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 管理费合计 {
            get {
                return this.管理费合计Field;
            }
            set {
                this.管理费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 利润合计 {
            get {
                return this.利润合计Field;
            }
            set {
                this.利润合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 规费合计 {
            get {
                return this.规费合计Field;
            }
            set {
                this.规费合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 税金合计 {
            get {
                return this.税金合计Field;
            }
            set {
                this.税金合计Field = value;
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
    public partial class 专业工程信息表 {
        
        private string 专业工程代码Field;
        
        private string 专业工程名称Field;
        
        private decimal 专业工程金额Field;
        
        private int 专业类型Field;
        
        private decimal 建筑面积或其他专业指标Field;
        
        private bool 建筑面积或其他专业指标FieldSpecified;
        
        private string 备注Field;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 专业工程代码 {
            get {
                return this.专业工程代码Field;
            }
            set {
                this.专业工程代码Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 专业工程名称 {
            get {
                return this.专业工程名称Field;
            }
            set {
                this.专业工程名称Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 专业工程金额 {
            get {
                return this.专业工程金额Field;
            }
            set {
                this.专业工程金额Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 专业类型 {
            get {
                return this.专业类型Field;
            }
            set {
                this.专业类型Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 建筑面积或其他专业指标 {
            get {
                return this.建筑面积或其他专业指标Field;
            }
            set {
                this.建筑面积或其他专业指标Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 建筑面积或其他专业指标Specified {
            get {
                return this.建筑面积或其他专业指标FieldSpecified;
            }
            set {
                this.建筑面积或其他专业指标FieldSpecified = value;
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
