namespace ServiceContract.drarolia.InputZheJiang.Build.Data {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class 技术措施清单综合单价分析表 {
        
        private System.Collections.Generic.List<技术措施清单综合单价分析表> 技术措施清单综合单价分析表1Field;

        private System.Collections.Generic.List<技术措施清单综合单价工料机分析表> 技术措施清单综合单价工料机分析表Field;
        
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
        
        [System.Xml.Serialization.XmlElementAttribute("技术措施清单综合单价分析表")]
        public System.Collections.Generic.List<技术措施清单综合单价分析表> 技术措施清单综合单价分析表1 {
            get {
                return this.技术措施清单综合单价分析表1Field;
            }
            set {
                this.技术措施清单综合单价分析表1Field = value;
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
        public decimal 合价 {
            get {
                return this.合价Field;
            }
            set {
                this.合价Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 定额人工费 {
            get {
                return this.定额人工费Field;
            }
            set {
                this.定额人工费Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 定额材料费 {
            get {
                return this.定额材料费Field;
            }
            set {
                this.定额材料费Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 定额机械费 {
            get {
                return this.定额机械费Field;
            }
            set {
                this.定额机械费Field = value;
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
        public decimal 风险费用 {
            get {
                return this.风险费用Field;
            }
            set {
                this.风险费用Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 风险费用Specified {
            get {
                return this.风险费用FieldSpecified;
            }
            set {
                this.风险费用FieldSpecified = value;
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
