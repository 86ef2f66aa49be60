namespace ServiceContract.drarolia.InputZheJiang.Build.Data {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class 专业工程列表 {
        private System.Collections.Generic.List<工程项目费用汇总表记录> 工程项目费用汇总表Field;

        private 分部分项工程量清单表 分部分项工程量清单表Field;

        private 技术措施项目清单表 技术措施项目清单表Field;

        private System.Collections.Generic.List<组织措施项目清单表记录> 组织措施项目清单表Field;

        private System.Collections.Generic.List<其他项目清单表标题> 其他项目清单表Field;

        private System.Collections.Generic.List<暂列金额明细表记录> 暂列金额明细表Field;

        private System.Collections.Generic.List<暂估价列表> 暂估价表Field;

        private 计日工表 计日工表Field;

        private System.Collections.Generic.List<总承包服务费项目表记录> 总承包服务费项目表Field;

        private System.Collections.Generic.List<专业人材机消耗量表记录> 专业人材机消耗量表Field;

        private System.Collections.Generic.List<招标方指定清单材料对应关系表记录> 招标方指定清单材料对应关系表Field;

        private System.Collections.Generic.List<人材机造价信息差额调整法表记录> 人材机造价信息差额调整法表Field;

        private System.Collections.Generic.List<人材机价格指数差额调整法表记录> 人材机价格指数差额调整法表Field;

        private System.Collections.Generic.List<标准费率明细表> 标准费率表Field;

        private System.Collections.Generic.List<索赔与现场签证汇总表记录> 索赔与现场签证汇总表Field;

        private string 专业工程代码Field;

        private string 专业工程名称Field;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("工程项目费用汇总表记录", IsNullable = false)]
        public System.Collections.Generic.List<工程项目费用汇总表记录> 工程项目费用汇总表 {
            get {
                return this.工程项目费用汇总表Field;
            }
            set {
                this.工程项目费用汇总表Field = value;
            }
        }

        /// <remarks/>
        public 分部分项工程量清单表 分部分项工程量清单表 {
            get {
                return this.分部分项工程量清单表Field;
            }
            set {
                this.分部分项工程量清单表Field = value;
            }
        }

        /// <remarks/>
        public 技术措施项目清单表 技术措施项目清单表 {
            get {
                return this.技术措施项目清单表Field;
            }
            set {
                this.技术措施项目清单表Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("组织措施项目清单表记录", IsNullable = false)]
        public System.Collections.Generic.List<组织措施项目清单表记录> 组织措施项目清单表 {
            get {
                return this.组织措施项目清单表Field;
            }
            set {
                this.组织措施项目清单表Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("其他项目清单表标题", IsNullable = false)]
        public System.Collections.Generic.List<其他项目清单表标题> 其他项目清单表 {
            get {
                return this.其他项目清单表Field;
            }
            set {
                this.其他项目清单表Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("暂列金额明细表记录", IsNullable = false)]
        public System.Collections.Generic.List<暂列金额明细表记录> 暂列金额明细表 {
            get {
                return this.暂列金额明细表Field;
            }
            set {
                this.暂列金额明细表Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("暂估价列表", IsNullable = false)]
        public System.Collections.Generic.List<暂估价列表> 暂估价表 {
            get {
                return this.暂估价表Field;
            }
            set {
                this.暂估价表Field = value;
            }
        }

        /// <remarks/>
        public 计日工表 计日工表 {
            get {
                return this.计日工表Field;
            }
            set {
                this.计日工表Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("总承包服务费项目表记录", IsNullable = false)]
        public System.Collections.Generic.List<总承包服务费项目表记录> 总承包服务费项目表 {
            get {
                return this.总承包服务费项目表Field;
            }
            set {
                this.总承包服务费项目表Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("专业人材机消耗量表记录", IsNullable = false)]
        public System.Collections.Generic.List<专业人材机消耗量表记录> 专业人材机消耗量表 {
            get {
                return this.专业人材机消耗量表Field;
            }
            set {
                this.专业人材机消耗量表Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("招标方指定清单材料对应关系表记录", IsNullable = false)]
        public System.Collections.Generic.List<招标方指定清单材料对应关系表记录> 招标方指定清单材料对应关系表 {
            get {
                return this.招标方指定清单材料对应关系表Field;
            }
            set {
                this.招标方指定清单材料对应关系表Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("人材机造价信息差额调整法表记录", IsNullable = false)]
        public System.Collections.Generic.List<人材机造价信息差额调整法表记录> 人材机造价信息差额调整法表 {
            get {
                return this.人材机造价信息差额调整法表Field;
            }
            set {
                this.人材机造价信息差额调整法表Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("人材机价格指数差额调整法表记录", IsNullable = false)]
        public System.Collections.Generic.List<人材机价格指数差额调整法表记录> 人材机价格指数差额调整法表 {
            get {
                return this.人材机价格指数差额调整法表Field;
            }
            set {
                this.人材机价格指数差额调整法表Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("标准费率明细表", IsNullable = false)]
        public System.Collections.Generic.List<标准费率明细表> 标准费率表 {
            get {
                return this.标准费率表Field;
            }
            set {
                this.标准费率表Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("索赔与现场签证汇总表记录", IsNullable = false)]
        public System.Collections.Generic.List<索赔与现场签证汇总表记录> 索赔与现场签证汇总表 {
            get {
                return this.索赔与现场签证汇总表Field;
            }
            set {
                this.索赔与现场签证汇总表Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 专业工程代码 {
            get {
                return this.专业工程代码Field;
            }
            set {
                this.专业工程代码Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 专业工程名称 {
            get {
                return this.专业工程名称Field;
            }
            set {
                this.专业工程名称Field = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class 工程项目费用汇总表记录 {
        private string 序号Field;

        private string 费用名称Field;

        private string 费用计算式Field;

        private decimal 费率Field;

        private decimal 金额Field;

        private int 费用类别Field;

        private string 备注Field;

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
        public string 费用名称 {
            get {
                return this.费用名称Field;
            }
            set {
                this.费用名称Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 费用计算式 {
            get {
                return this.费用计算式Field;
            }
            set {
                this.费用计算式Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 费率 {
            get {
                return this.费率Field;
            }
            set {
                this.费率Field = value;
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
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 费用类别 {
            get {
                return this.费用类别Field;
            }
            set {
                this.费用类别Field = value;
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

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class 分部分项工程量清单表标题 {
        private System.Collections.Generic.List<object> itemsField;

        private string 序号Field;

        private string 名称Field;

        private decimal 合价Field;

        private decimal 暂估价合计Field;

        private bool 暂估价合计FieldSpecified;

        private string 备注Field;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("分部分项工程量清单表标题", typeof(分部分项工程量清单表标题))]
        [System.Xml.Serialization.XmlElementAttribute("分部分项工程量清单表记录", typeof(分部分项工程量清单表记录))]
        public System.Collections.Generic.List<object> Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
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
        public decimal 暂估价合计 {
            get {
                return this.暂估价合计Field;
            }
            set {
                this.暂估价合计Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 暂估价合计Specified {
            get {
                return this.暂估价合计FieldSpecified;
            }
            set {
                this.暂估价合计FieldSpecified = value;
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

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class 分部分项工程量清单表记录 {
        private System.Collections.Generic.List<分部分项综合单价分析表> 分部分项综合单价分析表Field;

        private System.Collections.Generic.List<分部分项综合单价工料机分析表> 分部分项综合单价工料机分析表Field;

        private string 序号Field;

        private string 项目编码Field;

        private string 项目名称Field;

        private string 项目特征Field;

        private string 计量单位Field;

        private decimal 工程数量Field;

        private decimal 综合单价Field;

        private string 最低限价Field;

        private bool 最低限价FieldSpecified;

        private string 最高限价Field;

        private bool 最高限价FieldSpecified;

        private string 控制价金额Field;

        private bool 控制价金额FieldSpecified;

        private decimal 综合合价Field;

        private decimal 人工费Field;

        private decimal 材料费Field;

        private decimal 未计价材料费Field;

        private decimal 机械费Field;

        private decimal 机械指数Field;

        private decimal 管理费Field;

        private decimal 利润Field;

        private decimal 风险费用Field;

        private bool 风险费用FieldSpecified;

        private int 数据类型Field;

        private decimal 暂估合价Field;

        private bool 暂估合价FieldSpecified;

        private decimal 暂定综合单价Field;

        private bool 暂定综合单价FieldSpecified;

        private string 备注Field;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("分部分项综合单价分析表")]
        public System.Collections.Generic.List<分部分项综合单价分析表> 分部分项综合单价分析表 {
            get {
                return this.分部分项综合单价分析表Field;
            }
            set {
                this.分部分项综合单价分析表Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("分部分项综合单价工料机分析表")]
        public System.Collections.Generic.List<分部分项综合单价工料机分析表> 分部分项综合单价工料机分析表 {
            get {
                return this.分部分项综合单价工料机分析表Field;
            }
            set {
                this.分部分项综合单价工料机分析表Field = value;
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
        public string 项目编码 {
            get {
                return this.项目编码Field;
            }
            set {
                this.项目编码Field = value;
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
        public string 项目特征 {
            get {
                return this.项目特征Field;
            }
            set {
                this.项目特征Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 计量单位 {
            get {
                return this.计量单位Field;
            }
            set {
                this.计量单位Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 工程数量 {
            get {
                return this.工程数量Field;
            }
            set {
                this.工程数量Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 综合单价 {
            get {
                return this.综合单价Field;
            }
            set {
                this.综合单价Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 最低限价 {
            get {
                return this.最低限价Field;
            }
            set {
                this.最低限价Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 最低限价Specified {
            get {
                return this.最低限价FieldSpecified;
            }
            set {
                this.最低限价FieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 最高限价 {
            get {
                return this.最高限价Field;
            }
            set {
                this.最高限价Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 最高限价Specified {
            get {
                return this.最高限价FieldSpecified;
            }
            set {
                this.最高限价FieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 控制价金额 {
            get {
                return this.控制价金额Field;
            }
            set {
                this.控制价金额Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 控制价金额Specified {
            get {
                return this.控制价金额FieldSpecified;
            }
            set {
                this.控制价金额FieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 综合合价 {
            get {
                return this.综合合价Field;
            }
            set {
                this.综合合价Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 人工费 {
            get {
                return this.人工费Field;
            }
            set {
                this.人工费Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 材料费 {
            get {
                return this.材料费Field;
            }
            set {
                this.材料费Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 未计价材料费 {
            get {
                return this.未计价材料费Field;
            }
            set {
                this.未计价材料费Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 机械费 {
            get {
                return this.机械费Field;
            }
            set {
                this.机械费Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 机械指数 {
            get {
                return this.机械指数Field;
            }
            set {
                this.机械指数Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 管理费 {
            get {
                return this.管理费Field;
            }
            set {
                this.管理费Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 利润 {
            get {
                return this.利润Field;
            }
            set {
                this.利润Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 风险费用 {
            get {
                return this.风险费用Field;
            }
            set {
                this.风险费用Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 风险费用Specified {
            get {
                return this.风险费用FieldSpecified;
            }
            set {
                this.风险费用FieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 数据类型 {
            get {
                return this.数据类型Field;
            }
            set {
                this.数据类型Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 暂估合价 {
            get {
                return this.暂估合价Field;
            }
            set {
                this.暂估合价Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 暂估合价Specified {
            get {
                return this.暂估合价FieldSpecified;
            }
            set {
                this.暂估合价FieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 暂定综合单价 {
            get {
                return this.暂定综合单价Field;
            }
            set {
                this.暂定综合单价Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 暂定综合单价Specified {
            get {
                return this.暂定综合单价FieldSpecified;
            }
            set {
                this.暂定综合单价FieldSpecified = value;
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

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class 分部分项综合单价分析表 {
        private System.Collections.Generic.List<分部分项综合单价工料机分析表> 分部分项综合单价工料机分析表Field;

        private System.Collections.Generic.List<分部分项综合单价分析表> 分部分项综合单价分析表1Field;

        private string 编码Field;

        private string 名称Field;

        private string 单位Field;

        private decimal 数量Field;

        private decimal 单价Field;

        private decimal 合价Field;

        private decimal 定额人工费Field;

        private decimal 定额材料费Field;

        private decimal 定额机械费Field;

        private decimal 人工费Field;

        private decimal 材料费Field;

        private decimal 未计价材料费Field;

        private decimal 机械费Field;

        private decimal 机械指数Field;

        private decimal 管理费Field;

        private decimal 利润Field;

        private decimal 风险费用Field;

        private bool 风险费用FieldSpecified;

        private string 备注Field;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("分部分项综合单价工料机分析表")]
        public System.Collections.Generic.List<分部分项综合单价工料机分析表> 分部分项综合单价工料机分析表 {
            get {
                return this.分部分项综合单价工料机分析表Field;
            }
            set {
                this.分部分项综合单价工料机分析表Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("分部分项综合单价分析表")]
        public System.Collections.Generic.List<分部分项综合单价分析表> 分部分项综合单价分析表1 {
            get {
                return this.分部分项综合单价分析表1Field;
            }
            set {
                this.分部分项综合单价分析表1Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编码 {
            get {
                return this.编码Field;
            }
            set {
                this.编码Field = value;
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
        public decimal 定额人工费 {
            get {
                return this.定额人工费Field;
            }
            set {
                this.定额人工费Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 定额材料费 {
            get {
                return this.定额材料费Field;
            }
            set {
                this.定额材料费Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 定额机械费 {
            get {
                return this.定额机械费Field;
            }
            set {
                this.定额机械费Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 人工费 {
            get {
                return this.人工费Field;
            }
            set {
                this.人工费Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 材料费 {
            get {
                return this.材料费Field;
            }
            set {
                this.材料费Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 未计价材料费 {
            get {
                return this.未计价材料费Field;
            }
            set {
                this.未计价材料费Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 机械费 {
            get {
                return this.机械费Field;
            }
            set {
                this.机械费Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 机械指数 {
            get {
                return this.机械指数Field;
            }
            set {
                this.机械指数Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 管理费 {
            get {
                return this.管理费Field;
            }
            set {
                this.管理费Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 利润 {
            get {
                return this.利润Field;
            }
            set {
                this.利润Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 风险费用 {
            get {
                return this.风险费用Field;
            }
            set {
                this.风险费用Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 风险费用Specified {
            get {
                return this.风险费用FieldSpecified;
            }
            set {
                this.风险费用FieldSpecified = value;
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

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class 技术措施项目清单表标题 {
        private System.Collections.Generic.List<object> itemsField;

        private string 序号Field;

        private string 名称Field;

        private decimal 金额Field;

        private decimal 暂估价合计Field;

        private bool 暂估价合计FieldSpecified;

        private string 备注Field;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("技术措施项目清单表标题", typeof(技术措施项目清单表标题))]
        [System.Xml.Serialization.XmlElementAttribute("技术措施项目清单表记录", typeof(技术措施项目清单表记录))]
        public System.Collections.Generic.List<object> Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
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
        public decimal 金额 {
            get {
                return this.金额Field;
            }
            set {
                this.金额Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 暂估价合计 {
            get {
                return this.暂估价合计Field;
            }
            set {
                this.暂估价合计Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 暂估价合计Specified {
            get {
                return this.暂估价合计FieldSpecified;
            }
            set {
                this.暂估价合计FieldSpecified = value;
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
