namespace ServiceContract.drarolia.InputZheJiang.Build.Data {
    using System.Xml.Serialization;
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 浙江省建设工程计价成果文件数据标准 {
        
        private 建设项目信息表 建设项目信息表Field;
        
        private 建设项目招标信息表 建设项目招标信息表Field;
        
        private 建设项目招标控制价信息表 建设项目招标控制价信息表Field;
        
        private 建设项目投标报价信息表 建设项目投标报价信息表Field;
        
        private 建设项目竣工结算价信息表 建设项目竣工结算价信息表Field;
        
        private System.Collections.Generic.List<项目附加信息表记录> 项目附加信息表Field;
        
        private 项目数据信息 项目数据信息Field;
        
        /// <remarks/>
        public 建设项目信息表 建设项目信息表 {
            get {
                return this.建设项目信息表Field;
            }
            set {
                this.建设项目信息表Field = value;
            }
        }
        
        /// <remarks/>
        public 建设项目招标信息表 建设项目招标信息表 {
            get {
                return this.建设项目招标信息表Field;
            }
            set {
                this.建设项目招标信息表Field = value;
            }
        }
        
        /// <remarks/>
        public 建设项目招标控制价信息表 建设项目招标控制价信息表 {
            get {
                return this.建设项目招标控制价信息表Field;
            }
            set {
                this.建设项目招标控制价信息表Field = value;
            }
        }
        
        /// <remarks/>
        public 建设项目投标报价信息表 建设项目投标报价信息表 {
            get {
                return this.建设项目投标报价信息表Field;
            }
            set {
                this.建设项目投标报价信息表Field = value;
            }
        }
        
        /// <remarks/>
        public 建设项目竣工结算价信息表 建设项目竣工结算价信息表 {
            get {
                return this.建设项目竣工结算价信息表Field;
            }
            set {
                this.建设项目竣工结算价信息表Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("项目附加信息表记录", IsNullable=false)]
        public System.Collections.Generic.List<项目附加信息表记录> 项目附加信息表 {
            get {
                return this.项目附加信息表Field;
            }
            set {
                this.项目附加信息表Field = value;
            }
        }
        
        /// <remarks/>
        public 项目数据信息 项目数据信息 {
            get {
                return this.项目数据信息Field;
            }
            set {
                this.项目数据信息Field = value;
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
    public partial class 建设项目信息表 {
        
        private string 项目编号Field;
        
        private string 项目名称Field;
        
        private string 工程地市Field;
        
        private string 工程县区Field;
        
        private string 工程地点Field;
        
        private int 投资类型Field;
        
        private int 清单类型Field;
        
        private int 计价依据Field;
        
        private int 文件类型Field;
        
        private int 工程类别Field;
        
        private int 工程类型Field;
        
        private int 工程分类Field;
        
        private int 结构类型Field;
        
        private string 工程特征Field;
        
        private decimal 建筑面积或其他专业指标Field;
        
        private long 造价金额Field;
        
        private string 编制说明内容Field;
        
        private string 软件名称及版本Field;
        
        private 建设项目信息表地区级别 地区级别Field;
        
        private 建设项目信息表计税方式 计税方式Field;
        
        private string 接口版本Field;
        
        private string 地区Field;
        
        private string 预算锁号Field;
        
        private string 锁的SN号码Field;
        
        private string 备注Field;
        public 建设项目信息表() {
            this.接口版本Field = "2.0";
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 项目编号 {
            get {
                return this.项目编号Field;
            }
            set {
                this.项目编号Field = value;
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
        public string 工程地市 {
            get {
                return this.工程地市Field;
            }
            set {
                this.工程地市Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 工程县区 {
            get {
                return this.工程县区Field;
            }
            set {
                this.工程县区Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 工程地点 {
            get {
                return this.工程地点Field;
            }
            set {
                this.工程地点Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 投资类型 {
            get {
                return this.投资类型Field;
            }
            set {
                this.投资类型Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 清单类型 {
            get {
                return this.清单类型Field;
            }
            set {
                this.清单类型Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 计价依据 {
            get {
                return this.计价依据Field;
            }
            set {
                this.计价依据Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 文件类型 {
            get {
                return this.文件类型Field;
            }
            set {
                this.文件类型Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 工程类别 {
            get {
                return this.工程类别Field;
            }
            set {
                this.工程类别Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 工程类型 {
            get {
                return this.工程类型Field;
            }
            set {
                this.工程类型Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 工程分类 {
            get {
                return this.工程分类Field;
            }
            set {
                this.工程分类Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 结构类型 {
            get {
                return this.结构类型Field;
            }
            set {
                this.结构类型Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 工程特征 {
            get {
                return this.工程特征Field;
            }
            set {
                this.工程特征Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 建筑面积或其他专业指标 {
            get {
                return this.建筑面积或其他专业指标Field;
            }
            set {
                this.建筑面积或其他专业指标Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long 造价金额 {
            get {
                return this.造价金额Field;
            }
            set {
                this.造价金额Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制说明内容 {
            get {
                return this.编制说明内容Field;
            }
            set {
                this.编制说明内容Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 软件名称及版本 {
            get {
                return this.软件名称及版本Field;
            }
            set {
                this.软件名称及版本Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public 建设项目信息表地区级别 地区级别 {
            get {
                return this.地区级别Field;
            }
            set {
                this.地区级别Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public 建设项目信息表计税方式 计税方式 {
            get {
                return this.计税方式Field;
            }
            set {
                this.计税方式Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 接口版本 {
            get {
                return this.接口版本Field;
            }
            set {
                this.接口版本Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 地区 {
            get {
                return this.地区Field;
            }
            set {
                this.地区Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 预算锁号 {
            get {
                return this.预算锁号Field;
            }
            set {
                this.预算锁号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 锁的SN号码 {
            get {
                return this.锁的SN号码Field;
            }
            set {
                this.锁的SN号码Field = value;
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
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 建设项目招标信息表 {
        
        private string 招标人Field;
        
        private string 招标人法人或其授权人Field;
        
        private string 工程造价咨询人Field;
        
        private string 工程造价咨询人资质证号Field;
        
        private string 工程造价咨询人法人或其授权人Field;
        
        private string 编制人Field;
        
        private string 编制人资格证号Field;
        
        private string 编制时间Field;
        
        private string 复核人Field;
        
        private string 复核人资格证号Field;
        
        private string 复核时间Field;
        
        private string 招标代理机构Field;
        
        private string 招标代理机构资质证号Field;
        
        private string 招标范围Field;
        
        private string 软件公司Field;
        
        private string 软件识别码Field;
        
        private int 招标总工期Field;
        
        private string 设计单位Field;
        
        private string 招标要求担保类型Field;
        
        private string 备注Field;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标人 {
            get {
                return this.招标人Field;
            }
            set {
                this.招标人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标人法人或其授权人 {
            get {
                return this.招标人法人或其授权人Field;
            }
            set {
                this.招标人法人或其授权人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 工程造价咨询人 {
            get {
                return this.工程造价咨询人Field;
            }
            set {
                this.工程造价咨询人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 工程造价咨询人资质证号 {
            get {
                return this.工程造价咨询人资质证号Field;
            }
            set {
                this.工程造价咨询人资质证号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 工程造价咨询人法人或其授权人 {
            get {
                return this.工程造价咨询人法人或其授权人Field;
            }
            set {
                this.工程造价咨询人法人或其授权人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制人 {
            get {
                return this.编制人Field;
            }
            set {
                this.编制人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制人资格证号 {
            get {
                return this.编制人资格证号Field;
            }
            set {
                this.编制人资格证号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制时间 {
            get {
                return this.编制时间Field;
            }
            set {
                this.编制时间Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 复核人 {
            get {
                return this.复核人Field;
            }
            set {
                this.复核人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 复核人资格证号 {
            get {
                return this.复核人资格证号Field;
            }
            set {
                this.复核人资格证号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 复核时间 {
            get {
                return this.复核时间Field;
            }
            set {
                this.复核时间Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标代理机构 {
            get {
                return this.招标代理机构Field;
            }
            set {
                this.招标代理机构Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标代理机构资质证号 {
            get {
                return this.招标代理机构资质证号Field;
            }
            set {
                this.招标代理机构资质证号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标范围 {
            get {
                return this.招标范围Field;
            }
            set {
                this.招标范围Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 软件公司 {
            get {
                return this.软件公司Field;
            }
            set {
                this.软件公司Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 软件识别码 {
            get {
                return this.软件识别码Field;
            }
            set {
                this.软件识别码Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 招标总工期 {
            get {
                return this.招标总工期Field;
            }
            set {
                this.招标总工期Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 设计单位 {
            get {
                return this.设计单位Field;
            }
            set {
                this.设计单位Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标要求担保类型 {
            get {
                return this.招标要求担保类型Field;
            }
            set {
                this.招标要求担保类型Field = value;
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
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 建设项目招标控制价信息表 {
        
        private string 招标人Field;
        
        private string 招标人法人或其授权人Field;
        
        private string 工程造价咨询人Field;
        
        private string 工程造价咨询人资质证号Field;
        
        private string 工程造价咨询人法人或其授权人Field;
        
        private long 招标控制价金额Field;
        
        private string 编制人Field;
        
        private string 编制人资格证号Field;
        
        private string 编制时间Field;
        
        private string 复核人Field;
        
        private string 复核人资格证号Field;
        
        private string 复核时间Field;
        
        private string 备注Field;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标人 {
            get {
                return this.招标人Field;
            }
            set {
                this.招标人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标人法人或其授权人 {
            get {
                return this.招标人法人或其授权人Field;
            }
            set {
                this.招标人法人或其授权人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 工程造价咨询人 {
            get {
                return this.工程造价咨询人Field;
            }
            set {
                this.工程造价咨询人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 工程造价咨询人资质证号 {
            get {
                return this.工程造价咨询人资质证号Field;
            }
            set {
                this.工程造价咨询人资质证号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 工程造价咨询人法人或其授权人 {
            get {
                return this.工程造价咨询人法人或其授权人Field;
            }
            set {
                this.工程造价咨询人法人或其授权人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long 招标控制价金额 {
            get {
                return this.招标控制价金额Field;
            }
            set {
                this.招标控制价金额Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制人 {
            get {
                return this.编制人Field;
            }
            set {
                this.编制人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制人资格证号 {
            get {
                return this.编制人资格证号Field;
            }
            set {
                this.编制人资格证号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制时间 {
            get {
                return this.编制时间Field;
            }
            set {
                this.编制时间Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 复核人 {
            get {
                return this.复核人Field;
            }
            set {
                this.复核人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 复核人资格证号 {
            get {
                return this.复核人资格证号Field;
            }
            set {
                this.复核人资格证号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 复核时间 {
            get {
                return this.复核时间Field;
            }
            set {
                this.复核时间Field = value;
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
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 建设项目投标报价信息表 {
        
        private string 招标人Field;
        
        private string 投标人Field;
        
        private string 投标人资质证号Field;
        
        private int 工期Field;
        
        private long 投标总价Field;
        
        private string 质量承诺Field;
        
        private int 投标保证金Field;
        
        private string 担保类型Field;
        
        private string 项目经理或注册建造师Field;
        
        private string 项目经理或注册建造师资格证号Field;
        
        private string 投标人法人或其授权人Field;
        
        private string 编制人Field;
        
        private string 编制人资格证号Field;
        
        private string 编制时间Field;
        
        private string 电脑机器码Field;
        
        private string 备注Field;
        
        private string 软件公司Field;
        
        private string 软件识别码Field;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标人 {
            get {
                return this.招标人Field;
            }
            set {
                this.招标人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 投标人 {
            get {
                return this.投标人Field;
            }
            set {
                this.投标人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 投标人资质证号 {
            get {
                return this.投标人资质证号Field;
            }
            set {
                this.投标人资质证号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 工期 {
            get {
                return this.工期Field;
            }
            set {
                this.工期Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long 投标总价 {
            get {
                return this.投标总价Field;
            }
            set {
                this.投标总价Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 质量承诺 {
            get {
                return this.质量承诺Field;
            }
            set {
                this.质量承诺Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 投标保证金 {
            get {
                return this.投标保证金Field;
            }
            set {
                this.投标保证金Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 担保类型 {
            get {
                return this.担保类型Field;
            }
            set {
                this.担保类型Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 项目经理或注册建造师 {
            get {
                return this.项目经理或注册建造师Field;
            }
            set {
                this.项目经理或注册建造师Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 项目经理或注册建造师资格证号 {
            get {
                return this.项目经理或注册建造师资格证号Field;
            }
            set {
                this.项目经理或注册建造师资格证号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 投标人法人或其授权人 {
            get {
                return this.投标人法人或其授权人Field;
            }
            set {
                this.投标人法人或其授权人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制人 {
            get {
                return this.编制人Field;
            }
            set {
                this.编制人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制人资格证号 {
            get {
                return this.编制人资格证号Field;
            }
            set {
                this.编制人资格证号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制时间 {
            get {
                return this.编制时间Field;
            }
            set {
                this.编制时间Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 电脑机器码 {
            get {
                return this.电脑机器码Field;
            }
            set {
                this.电脑机器码Field = value;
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
        public string 软件公司 {
            get {
                return this.软件公司Field;
            }
            set {
                this.软件公司Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 软件识别码 {
            get {
                return this.软件识别码Field;
            }
            set {
                this.软件识别码Field = value;
            }
        }
    }
}
