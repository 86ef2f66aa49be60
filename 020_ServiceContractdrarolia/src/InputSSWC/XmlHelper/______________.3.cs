namespace ServiceContract.drarolia.InputSSWC.XmlHelper {
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 金属结构设备及安装工程清单表 {
        
        private System.Collections.Generic.List<金属结构设备及安装工程定额表> 金属结构设备及安装工程定额表Field;
        
        private string 序号Field;
        
        private string 项目编码Field;

        private int 费用类型Field;
        
        private string 项目名称Field;
        
        private string 项目特征Field;
        
        private string 计量单位Field;
        
        private decimal 工程量Field;
        
        private decimal 安装费单价Field;
        
        private decimal 安装费单价下限Field;
        
        private decimal 安装费单价上限Field;
        
        private decimal 安装费合价Field;
        
        private decimal 设备费单价Field;
        
        private decimal 设备费单价下限Field;
        
        private decimal 设备费单价上限Field;
        
        private decimal 设备费合价Field;
        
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
        
        private int 评审清单Field;
        
        private string 备注Field;
        
        private string 主要技术条款编码Field;
        
        private string 单价组合Field;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("金属结构设备及安装工程定额表")]
        public System.Collections.Generic.List<金属结构设备及安装工程定额表> 金属结构设备及安装工程定额表 {
            get {
                return this.金属结构设备及安装工程定额表Field;
            }
            set {
                this.金属结构设备及安装工程定额表Field = value;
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
        public int 费用类型 {
            get {
                return this.费用类型Field;
            }
            set {
                this.费用类型Field = value;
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
        public decimal 工程量 {
            get {
                return this.工程量Field;
            }
            set {
                this.工程量Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 安装费单价 {
            get {
                return this.安装费单价Field;
            }
            set {
                this.安装费单价Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 安装费单价下限 {
            get {
                return this.安装费单价下限Field;
            }
            set {
                this.安装费单价下限Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 安装费单价上限 {
            get {
                return this.安装费单价上限Field;
            }
            set {
                this.安装费单价上限Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 安装费合价 {
            get {
                return this.安装费合价Field;
            }
            set {
                this.安装费合价Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 设备费单价 {
            get {
                return this.设备费单价Field;
            }
            set {
                this.设备费单价Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 设备费单价下限 {
            get {
                return this.设备费单价下限Field;
            }
            set {
                this.设备费单价下限Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 设备费单价上限 {
            get {
                return this.设备费单价上限Field;
            }
            set {
                this.设备费单价上限Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 设备费合价 {
            get {
                return this.设备费合价Field;
            }
            set {
                this.设备费合价Field = value;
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
        public decimal 其他费 {
            get {
                return this.其他费Field;
            }
            set {
                this.其他费Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 措施费 {
            get {
                return this.措施费Field;
            }
            set {
                this.措施费Field = value;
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
        public decimal 间接费 {
            get {
                return this.间接费Field;
            }
            set {
                this.间接费Field = value;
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
        public decimal 材料补差 {
            get {
                return this.材料补差Field;
            }
            set {
                this.材料补差Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 装置性材料费 {
            get {
                return this.装置性材料费Field;
            }
            set {
                this.装置性材料费Field = value;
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
        public int 评审清单 {
            get {
                return this.评审清单Field;
            }
            set {
                this.评审清单Field = value;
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
        public string 主要技术条款编码 {
            get {
                return this.主要技术条款编码Field;
            }
            set {
                this.主要技术条款编码Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 单价组合 {
            get {
                return this.单价组合Field;
            }
            set {
                this.单价组合Field = value;
            }
        }
    }
}
