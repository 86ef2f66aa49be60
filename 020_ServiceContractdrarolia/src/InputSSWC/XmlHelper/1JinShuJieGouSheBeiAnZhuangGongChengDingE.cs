namespace ServiceContract.drarolia.InputSSWC.XmlHelper {
    using System;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 金属结构设备及安装工程定额表 {
        
        private System.Collections.Generic.List<金属结构设备及安装工程定额人材机表> 金属结构设备及安装工程定额人材机表Field;
        
        private System.Collections.Generic.List<金属结构设备及安装工程定额取费表> 金属结构设备及安装工程定额取费表Field;
        
        private string 序号Field;
        
        private string 定额编码Field;
        
        private int 费用类型Field;
        
        private string 施工措施Field;
        
        private string 定额名称Field;
        
        private string 计量单位Field;
        
        private decimal 定额系数Field;
        
        private decimal 安装费单价Field;
        
        private decimal 安装费合价Field;
        
        private decimal 设备费单价Field;
        
        private decimal 设备费合价Field;
        
        private string 取费类别Field;
        
        private decimal 人工费Field;
        
        private decimal 材料费Field;
        
        private decimal 机械费Field;
        
        private decimal 其他费Field;
        
        private decimal 措施费Field;
        
        private decimal 规费Field;
        
        private decimal 管理费Field;
        
        private decimal 间接费Field;
        
        private decimal 利润Field;
        
        private decimal 材料补差Field;
        
        private decimal 装置性材料费Field;
        
        private decimal 税金Field;
        
        private decimal 综合下浮Field;
        
        private string 备注Field;
        
        [System.Xml.Serialization.XmlElementAttribute("金属结构设备及安装工程定额人材机表")]
        public System.Collections.Generic.List<金属结构设备及安装工程定额人材机表> 金属结构设备及安装工程定额人材机表 {
            get {
                return this.金属结构设备及安装工程定额人材机表Field;
            }
            set {
                this.金属结构设备及安装工程定额人材机表Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("金属结构设备及安装工程定额取费表")]
        public System.Collections.Generic.List<金属结构设备及安装工程定额取费表> 金属结构设备及安装工程定额取费表 {
            get {
                return this.金属结构设备及安装工程定额取费表Field;
            }
            set {
                this.金属结构设备及安装工程定额取费表Field = value;
            }
        }
        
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
        public string 定额编码 {
            get {
                return this.定额编码Field;
            }
            set {
                this.定额编码Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 费用类型 {
            get {
                return this.费用类型Field;
            }
            set {
                this.费用类型Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 施工措施 {
            get {
                return this.施工措施Field;
            }
            set {
                this.施工措施Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 定额名称 {
            get {
                return this.定额名称Field;
            }
            set {
                this.定额名称Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 计量单位 {
            get {
                return this.计量单位Field;
            }
            set {
                this.计量单位Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 定额系数 {
            get {
                return this.定额系数Field;
            }
            set {
                this.定额系数Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 安装费单价 {
            get {
                return this.安装费单价Field;
            }
            set {
                this.安装费单价Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 安装费合价 {
            get {
                return this.安装费合价Field;
            }
            set {
                this.安装费合价Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 设备费单价 {
            get {
                return this.设备费单价Field;
            }
            set {
                this.设备费单价Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 设备费合价 {
            get {
                return this.设备费合价Field;
            }
            set {
                this.设备费合价Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 取费类别 {
            get {
                return this.取费类别Field;
            }
            set {
                this.取费类别Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 人工费 {
            get {
                return this.人工费Field;
            }
            set {
                this.人工费Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 材料费 {
            get {
                return this.材料费Field;
            }
            set {
                this.材料费Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 机械费 {
            get {
                return this.机械费Field;
            }
            set {
                this.机械费Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 其他费 {
            get {
                return this.其他费Field;
            }
            set {
                this.其他费Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 措施费 {
            get {
                return this.措施费Field;
            }
            set {
                this.措施费Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 规费 {
            get {
                return this.规费Field;
            }
            set {
                this.规费Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 管理费 {
            get {
                return this.管理费Field;
            }
            set {
                this.管理费Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 间接费 {
            get {
                return this.间接费Field;
            }
            set {
                this.间接费Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 利润 {
            get {
                return this.利润Field;
            }
            set {
                this.利润Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 材料补差 {
            get {
                return this.材料补差Field;
            }
            set {
                this.材料补差Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 装置性材料费 {
            get {
                return this.装置性材料费Field;
            }
            set {
                this.装置性材料费Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 税金 {
            get {
                return this.税金Field;
            }
            set {
                this.税金Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 综合下浮 {
            get {
                return this.综合下浮Field;
            }
            set {
                this.综合下浮Field = value;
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
    public partial class 金属结构设备及安装工程定额人材机表 {
        
        private string 编码Field;
        
        private string 名称Field;
        
        private string 单位Field;
        
        private decimal 数量Field;
        
        private decimal 单价Field;
        
        private decimal 限价Field;
        
        private int 类别Field;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编码 {
            get {
                return this.编码Field;
            }
            set {
                this.编码Field = value;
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
        public int 类别 {
            get {
                return this.类别Field;
            }
            set {
                this.类别Field = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 金属结构设备及安装工程定额取费表 {
        
        private string 序号Field;
        
        private string 名称Field;
        
        private string 单位Field;
        
        private decimal 费率Field;
        
        private bool 费率FieldSpecified;
        
        private decimal 计算基数Field;
        
        private bool 计算基数FieldSpecified;
        
        private decimal 合价Field;
        
        private string 备注Field;
        
        private int 类别Field;
        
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
        public decimal 费率 {
            get {
                return this.费率Field;
            }
            set {
                this.费率Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 费率Specified {
            get {
                return this.费率FieldSpecified;
            }
            set {
                this.费率FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 计算基数 {
            get {
                return this.计算基数Field;
            }
            set {
                this.计算基数Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 计算基数Specified {
            get {
                return this.计算基数FieldSpecified;
            }
            set {
                this.计算基数FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 合价 {
            get {
                return this.合价Field;
            }
            set {
                this.合价Field = value;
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
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 类别 {
            get {
                return this.类别Field;
            }
            set {
                this.类别Field = value;
            }
        }
    }
}
