namespace ServiceContract.drarolia.InputZheJiang.Build.Data {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class 技术措施项目清单表记录 {
        
        private System.Collections.Generic.List<技术措施清单综合单价分析表> 技术措施清单综合单价分析表Field;

        private System.Collections.Generic.List<技术措施清单综合单价工料机分析表> 技术措施清单综合单价工料机分析表Field;
        
        private string 序号Field;
        
        private string 项目编码Field;
        
        private string 项目名称Field;
        
        private string 项目特征Field;
        
        private string 计量单位Field;
        
        private decimal 工程数量Field;
        
        private decimal 综合单价Field;
        
        private decimal 综合合价Field;

        private string 最低限价Field;

        private bool 最低限价FieldSpecified;

        private string 最高限价Field;

        private bool 最高限价FieldSpecified;

        private string 控制价金额Field;

        private bool 控制价金额FieldSpecified;

        private decimal 人工费Field;
        
        private decimal 材料费Field;
        
        private decimal 未计价材料费Field;
        
        private decimal 机械费Field;
        
        private decimal 机械指数Field;
        
        private decimal 管理费Field;
        
        private decimal 利润Field;
        
        private decimal 风险费Field;

        private bool 风险费FieldSpecified;

        private int 数据类型Field;

        private decimal 暂估合价Field;

        private bool 暂估合价FieldSpecified;

        private decimal 暂定综合单价Field;

        private bool 暂定综合单价FieldSpecified;
        
        private string 备注Field;
        
        [System.Xml.Serialization.XmlElementAttribute("技术措施清单综合单价分析表")]
        public System.Collections.Generic.List<技术措施清单综合单价分析表> 技术措施清单综合单价分析表 {
            get {
                return this.技术措施清单综合单价分析表Field;
            }
            set {
                this.技术措施清单综合单价分析表Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("技术措施清单综合单价工料机分析表")]
        public System.Collections.Generic.List<技术措施清单综合单价工料机分析表> 技术措施清单综合单价工料机分析表 {
            get {
                return this.技术措施清单综合单价工料机分析表Field;
            }
            set {
                this.技术措施清单综合单价工料机分析表Field = value;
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
        public string 项目编码 {
            get {
                return this.项目编码Field;
            }
            set {
                this.项目编码Field = value;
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
        public string 项目特征 {
            get {
                return this.项目特征Field;
            }
            set {
                this.项目特征Field = value;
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
        public decimal 工程数量 {
            get {
                return this.工程数量Field;
            }
            set {
                this.工程数量Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 综合单价 {
            get {
                return this.综合单价Field;
            }
            set {
                this.综合单价Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 综合合价 {
            get {
                return this.综合合价Field;
            }
            set {
                this.综合合价Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 最低限价 {
            get {
                return this.最低限价Field;
            }
            set {
                this.最低限价Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 最低限价Specified {
            get {
                return this.最低限价FieldSpecified;
            }
            set {
                this.最低限价FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 最高限价 {
            get {
                return this.最高限价Field;
            }
            set {
                this.最高限价Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 最高限价Specified {
            get {
                return this.最高限价FieldSpecified;
            }
            set {
                this.最高限价FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 控制价金额 {
            get {
                return this.控制价金额Field;
            }
            set {
                this.控制价金额Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 控制价金额Specified {
            get {
                return this.控制价金额FieldSpecified;
            }
            set {
                this.控制价金额FieldSpecified = value;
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
        public decimal 未计价材料费 {
            get {
                return this.未计价材料费Field;
            }
            set {
                this.未计价材料费Field = value;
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
        public decimal 机械指数 {
            get {
                return this.机械指数Field;
            }
            set {
                this.机械指数Field = value;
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
        public decimal 利润 {
            get {
                return this.利润Field;
            }
            set {
                this.利润Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 风险费 {
            get {
                return this.风险费Field;
            }
            set {
                this.风险费Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 风险费Specified {
            get {
                return this.风险费FieldSpecified;
            }
            set {
                this.风险费FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 数据类型 {
            get {
                return this.数据类型Field;
            }
            set {
                this.数据类型Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 暂估合价 {
            get {
                return this.暂估合价Field;
            }
            set {
                this.暂估合价Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 暂估合价Specified {
            get {
                return this.暂估合价FieldSpecified;
            }
            set {
                this.暂估合价FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 暂定综合单价 {
            get {
                return this.暂定综合单价Field;
            }
            set {
                this.暂定综合单价Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 暂定综合单价Specified {
            get {
                return this.暂定综合单价FieldSpecified;
            }
            set {
                this.暂定综合单价FieldSpecified = value;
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
