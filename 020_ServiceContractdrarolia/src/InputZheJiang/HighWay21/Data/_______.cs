namespace ServiceContract.drarolia.InputZheJiang.HighWay21.Data {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 工程量清单明细 {
        
        private System.Collections.Generic.List<object> itemsField;
        
        private string 序号Field;
        
        private 工程量清单明细清单章节 清单章节Field;
        
        private string guid;
        
        private string 子目长编号Field;
        
        private string 子目号Field;
        
        private string 子目名称Field;
        
        private string 单位Field;
        
        private decimal 数量Field;
        
        private decimal 单价Field;
        
        private decimal 合价Field;
        
        private string 备注Field;
        
        private 工程量清单明细数据类型 数据类型Field;
        
        private decimal 人工费Field;
        
        private decimal 人工单价Field;
        
        private decimal 人工消耗量Field;
        
        private decimal 主材费Field;
        
        private decimal 辅材费Field;
        
        private decimal 机械使用费Field;
        
        private decimal 设备费Field;
        
        private decimal 措施费1Field;
        
        private decimal 措施费2Field;
        
        private decimal 企业管理费Field;
        
        private decimal 规费Field;
        
        private decimal 利润Field;
        
        private decimal 税金Field;
        
        private 工程量清单明细评审清单 评审清单Field;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("定额信息表", typeof(定额信息表))]
        [System.Xml.Serialization.XmlElementAttribute("工程量清单明细", typeof(工程量清单明细))]
        [System.Xml.Serialization.XmlElementAttribute("清单主材表", typeof(清单主材表))]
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
        public 工程量清单明细清单章节 清单章节 {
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
        public string GUID {
            get {
                return this.guid;
            }
            set {
                this.guid = value;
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
        public 工程量清单明细数据类型 数据类型 {
            get {
                return this.数据类型Field;
            }
            set {
                this.数据类型Field = value;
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
        public decimal 人工单价 {
            get {
                return this.人工单价Field;
            }
            set {
                this.人工单价Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 人工消耗量 {
            get {
                return this.人工消耗量Field;
            }
            set {
                this.人工消耗量Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 主材费 {
            get {
                return this.主材费Field;
            }
            set {
                this.主材费Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 辅材费 {
            get {
                return this.辅材费Field;
            }
            set {
                this.辅材费Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 机械使用费 {
            get {
                return this.机械使用费Field;
            }
            set {
                this.机械使用费Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 设备费 {
            get {
                return this.设备费Field;
            }
            set {
                this.设备费Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 措施费1 {
            get {
                return this.措施费1Field;
            }
            set {
                this.措施费1Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 措施费2 {
            get {
                return this.措施费2Field;
            }
            set {
                this.措施费2Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 企业管理费 {
            get {
                return this.企业管理费Field;
            }
            set {
                this.企业管理费Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 规费 {
            get {
                return this.规费Field;
            }
            set {
                this.规费Field = value;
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
        public decimal 税金 {
            get {
                return this.税金Field;
            }
            set {
                this.税金Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public 工程量清单明细评审清单 评审清单 {
            get {
                return this.评审清单Field;
            }
            set {
                this.评审清单Field = value;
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
    public partial class 定额信息表 {
        
        private string guid;
        
        private System.Collections.Generic.List<定额人材机含量明细> 定额人材机含量明细Field;
        
        private string 序号Field;
        
        private string 定额编号Field;
        
        private string 定额名称Field;
        
        private string 单位Field;
        
        private decimal 数量Field;
        
        private decimal 单价Field;
        
        private decimal 合价Field;
        
        private string 备注Field;
        
        private 定额信息表数据类型 数据类型Field;
        
        private decimal 人工费Field;
        
        private decimal 主材费Field;
        
        private decimal 辅材费Field;
        
        private decimal 机械使用费Field;
        
        private decimal 设备费Field;
        
        private decimal 措施费1Field;
        
        private decimal 措施费2Field;
        
        private decimal 企业管理费Field;
        
        private decimal 规费Field;
        
        private decimal 利润Field;
        
        private decimal 税金Field;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string GUID {
            get {
                return this.guid;
            }
            set {
                this.guid = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("定额人材机含量明细")]
        public System.Collections.Generic.List<定额人材机含量明细> 定额人材机含量明细 {
            get {
                return this.定额人材机含量明细Field;
            }
            set {
                this.定额人材机含量明细Field = value;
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
        public string 定额编号 {
            get {
                return this.定额编号Field;
            }
            set {
                this.定额编号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 定额名称 {
            get {
                return this.定额名称Field;
            }
            set {
                this.定额名称Field = value;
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
        public 定额信息表数据类型 数据类型 {
            get {
                return this.数据类型Field;
            }
            set {
                this.数据类型Field = value;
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
        public decimal 主材费 {
            get {
                return this.主材费Field;
            }
            set {
                this.主材费Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 辅材费 {
            get {
                return this.辅材费Field;
            }
            set {
                this.辅材费Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 机械使用费 {
            get {
                return this.机械使用费Field;
            }
            set {
                this.机械使用费Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 设备费 {
            get {
                return this.设备费Field;
            }
            set {
                this.设备费Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 措施费1 {
            get {
                return this.措施费1Field;
            }
            set {
                this.措施费1Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 措施费2 {
            get {
                return this.措施费2Field;
            }
            set {
                this.措施费2Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 企业管理费 {
            get {
                return this.企业管理费Field;
            }
            set {
                this.企业管理费Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 规费 {
            get {
                return this.规费Field;
            }
            set {
                this.规费Field = value;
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
        public decimal 税金 {
            get {
                return this.税金Field;
            }
            set {
                this.税金Field = value;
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
    public partial class 清单主材明细 {
        
        private string 序号Field;
        
        private string 材料编码Field;
        
        private string 主材名称Field;
        
        private string 单位Field;
        
        private decimal 主材消耗量Field;
        
        private decimal 单价Field;
        
        private decimal 合价Field;
        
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
        public string 材料编码 {
            get {
                return this.材料编码Field;
            }
            set {
                this.材料编码Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 主材名称 {
            get {
                return this.主材名称Field;
            }
            set {
                this.主材名称Field = value;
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
        public decimal 主材消耗量 {
            get {
                return this.主材消耗量Field;
            }
            set {
                this.主材消耗量Field = value;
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
    }
}
