namespace ServiceContract.drarolia.InputXiangShan.Build.Data
{
    using System.Xml.Serialization;
    using System.Diagnostics;
    using System.Xml;
    using System.Collections.Generic;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class 技术措施项目清单表标题 {
        
        private List<object> itemsField;
        
        private string 序号Field;
        
        private string 名称Field;
        
        private decimal 金额Field;
        
        private decimal 暂估价合计Field;
        
        private bool 暂估价合计FieldSpecified;
        
        private string 备注Field;
        
        [System.Xml.Serialization.XmlElementAttribute("技术措施项目清单表标题", typeof(技术措施项目清单表标题))]
        [System.Xml.Serialization.XmlElementAttribute("技术措施项目清单表记录", typeof(技术措施项目清单表记录))]
        public List<object> Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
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
        public string 名称 {
            get {
                return this.名称Field;
            }
            set {
                this.名称Field = value;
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
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 暂估价合计 {
            get {
                return this.暂估价合计Field;
            }
            set {
                this.暂估价合计Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 暂估价合计Specified {
            get {
                return this.暂估价合计FieldSpecified;
            }
            set {
                this.暂估价合计FieldSpecified = value;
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
    public class 技术措施项目清单表记录 {
        
        private List<技术措施清单综合单价分析表> 技术措施清单综合单价分析表Field;
        
        private List<技术措施清单综合单价工料机分析表> 技术措施清单综合单价工料机分析表Field;
        
        private string 序号Field;
        
        private string 项目编码Field;
        
        private string 项目名称Field;
        
        private string 项目特征Field;
        
        private string 计量单位Field;
        
        private decimal 工程数量Field;
        
        private decimal 综合单价Field;
        
        private decimal 最低限价Field;
        
        private bool 最低限价FieldSpecified;
        
        private decimal 最高限价Field;
        
        private bool 最高限价FieldSpecified;
        
        private decimal 暂定单价Field;
        
        private bool 暂定单价FieldSpecified;
        
        private decimal 暂估合价Field;
        
        private bool 暂估合价FieldSpecified;
        
        private decimal 综合合价Field;
        
        private decimal 人工费Field;
        
        private decimal 材料费Field;
        
        private decimal 机械费Field;
        
        private decimal 管理费Field;
        
        private decimal 利润Field;
        
        private decimal 组织措施Field;
        
        private decimal 安全文明施工费Field;
        
        private decimal 税金Field;
        
        private decimal 规费Field;
        
        private decimal 人工费合价Field;
        
        private decimal 机械费合价Field;
        
        private int 数据类型Field;
        
        private string 备注Field;
        
        [System.Xml.Serialization.XmlElementAttribute("技术措施清单综合单价分析表")]
        public List<技术措施清单综合单价分析表> 技术措施清单综合单价分析表 {
            get {
                return this.技术措施清单综合单价分析表Field;
            }
            set {
                this.技术措施清单综合单价分析表Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("技术措施清单综合单价工料机分析表")]
        public List<技术措施清单综合单价工料机分析表> 技术措施清单综合单价工料机分析表 {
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
        public decimal 最低限价 {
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
        public decimal 最高限价 {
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
        public decimal 暂定单价 {
            get {
                return this.暂定单价Field;
            }
            set {
                this.暂定单价Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 暂定单价Specified {
            get {
                return this.暂定单价FieldSpecified;
            }
            set {
                this.暂定单价FieldSpecified = value;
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
        public decimal 综合合价 {
            get {
                return this.综合合价Field;
            }
            set {
                this.综合合价Field = value;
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
        public decimal 组织措施 {
            get {
                return this.组织措施Field;
            }
            set {
                this.组织措施Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 安全文明施工费 {
            get {
                return this.安全文明施工费Field;
            }
            set {
                this.安全文明施工费Field = value;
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
        public decimal 规费 {
            get {
                return this.规费Field;
            }
            set {
                this.规费Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 人工费合价 {
            get {
                return this.人工费合价Field;
            }
            set {
                this.人工费合价Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 机械费合价 {
            get {
                return this.机械费合价Field;
            }
            set {
                this.机械费合价Field = value;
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
    public class 技术措施清单综合单价分析表 {
        
        private List<技术措施清单综合单价分析表> 技术措施清单综合单价分析表1Field;
        
        private List<技术措施清单综合单价工料机分析表> 技术措施清单综合单价工料机分析表Field;
        
        private string 编码Field;
        
        private string 名称Field;
        
        private string 单位Field;
        
        private decimal 数量Field;
        
        private decimal 单价Field;
        
        private decimal 合价Field;
        
        private decimal 人工费Field;
        
        private decimal 材料费Field;
        
        private decimal 机械费Field;
        
        private decimal 管理费Field;
        
        private decimal 利润Field;
        
        private decimal 组织措施Field;
        
        private decimal 安全文明施工费Field;
        
        private decimal 税金Field;
        
        private decimal 规费Field;
        
        private decimal 人工费合价Field;
        
        private decimal 机械费合价Field;
        
        private string 备注Field;
        
        [System.Xml.Serialization.XmlElementAttribute("技术措施清单综合单价分析表")]
        public List<技术措施清单综合单价分析表> 技术措施清单综合单价分析表1 {
            get {
                return this.技术措施清单综合单价分析表1Field;
            }
            set {
                this.技术措施清单综合单价分析表1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("技术措施清单综合单价工料机分析表")]
        public List<技术措施清单综合单价工料机分析表> 技术措施清单综合单价工料机分析表 {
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
        public decimal 组织措施 {
            get {
                return this.组织措施Field;
            }
            set {
                this.组织措施Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 安全文明施工费 {
            get {
                return this.安全文明施工费Field;
            }
            set {
                this.安全文明施工费Field = value;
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
        public decimal 规费 {
            get {
                return this.规费Field;
            }
            set {
                this.规费Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 人工费合价 {
            get {
                return this.人工费合价Field;
            }
            set {
                this.人工费合价Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 机械费合价 {
            get {
                return this.机械费合价Field;
            }
            set {
                this.机械费合价Field = value;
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
    public class 人材机造价信息差额调整法表记录 {
        
        private string 序号Field;
        
        private string 名称Field;
        
        private string 规格型号Field;
        
        private string 单位Field;
        
        private decimal 数量Field;
        
        private decimal 波动幅度Field;
        
        private decimal 可调幅度Field;
        
        private decimal 基准单价Field;
        
        private decimal 调整单价Field;
        
        private decimal 价差Field;
        
        private decimal 价差合计Field;
        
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
        public decimal 波动幅度 {
            get {
                return this.波动幅度Field;
            }
            set {
                this.波动幅度Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 可调幅度 {
            get {
                return this.可调幅度Field;
            }
            set {
                this.可调幅度Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 基准单价 {
            get {
                return this.基准单价Field;
            }
            set {
                this.基准单价Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 调整单价 {
            get {
                return this.调整单价Field;
            }
            set {
                this.调整单价Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 价差 {
            get {
                return this.价差Field;
            }
            set {
                this.价差Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 价差合计 {
            get {
                return this.价差合计Field;
            }
            set {
                this.价差合计Field = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class 人材机价格指数差额调整法表记录 {
        
        private string 序号Field;
        
        private string 名称Field;
        
        private string 规格型号Field;
        
        private string 定值权重AField;
        
        private string 定值权重BField;
        
        private string 基本价格指数Field;
        
        private string 现行价格指数Field;
        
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
        public string 规格型号 {
            get {
                return this.规格型号Field;
            }
            set {
                this.规格型号Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 定值权重A {
            get {
                return this.定值权重AField;
            }
            set {
                this.定值权重AField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 定值权重B {
            get {
                return this.定值权重BField;
            }
            set {
                this.定值权重BField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 基本价格指数 {
            get {
                return this.基本价格指数Field;
            }
            set {
                this.基本价格指数Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 现行价格指数 {
            get {
                return this.现行价格指数Field;
            }
            set {
                this.现行价格指数Field = value;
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
