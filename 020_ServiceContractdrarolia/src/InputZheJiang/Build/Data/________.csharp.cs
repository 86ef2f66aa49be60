namespace ServiceContract.drarolia.InputZheJiang.Build.Data
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class 人材机汇总表记录
    {

        private int 人材机IDField;

        private string 编码Field;

        private string 名称Field;

        private string 规格型号Field;

        private string 单位Field;

        private decimal 消耗量Field;

        private decimal 最少限量Field;

        private bool 最少限量FieldSpecified;

        private decimal 最多限量Field;

        private bool 最多限量FieldSpecified;

        private decimal 预算价Field;

        private decimal 实际价Field;

        private decimal 最低限价Field;

        private bool 最低限价FieldSpecified;

        private decimal 最高限价Field;

        private bool 最高限价FieldSpecified;

        private int 人材机类别Field;

        private bool 主要材料Field;

        private bool 甲供材料Field;

        private bool 甲供材料FieldSpecified;

        private int 招标材料Field;

        private bool 招标材料FieldSpecified;

        private string 备注Field;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 人材机ID
        {
            get
            {
                return this.人材机IDField;
            }
            set
            {
                this.人材机IDField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编码
        {
            get
            {
                return this.编码Field;
            }
            set
            {
                this.编码Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 名称
        {
            get
            {
                return this.名称Field;
            }
            set
            {
                this.名称Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 规格型号
        {
            get
            {
                return this.规格型号Field;
            }
            set
            {
                this.规格型号Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 单位
        {
            get
            {
                return this.单位Field;
            }
            set
            {
                this.单位Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 消耗量
        {
            get
            {
                return this.消耗量Field;
            }
            set
            {
                this.消耗量Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 最少限量
        {
            get
            {
                return this.最少限量Field;
            }
            set
            {
                this.最少限量Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 最少限量Specified
        {
            get
            {
                return this.最少限量FieldSpecified;
            }
            set
            {
                this.最少限量FieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 最多限量
        {
            get
            {
                return this.最多限量Field;
            }
            set
            {
                this.最多限量Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 最多限量Specified
        {
            get
            {
                return this.最多限量FieldSpecified;
            }
            set
            {
                this.最多限量FieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 预算价
        {
            get
            {
                return this.预算价Field;
            }
            set
            {
                this.预算价Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 实际价
        {
            get
            {
                return this.实际价Field;
            }
            set
            {
                this.实际价Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 最低限价
        {
            get
            {
                return this.最低限价Field;
            }
            set
            {
                this.最低限价Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 最低限价Specified
        {
            get
            {
                return this.最低限价FieldSpecified;
            }
            set
            {
                this.最低限价FieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 最高限价
        {
            get
            {
                return this.最高限价Field;
            }
            set
            {
                this.最高限价Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 最高限价Specified
        {
            get
            {
                return this.最高限价FieldSpecified;
            }
            set
            {
                this.最高限价FieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 人材机类别
        {
            get
            {
                return this.人材机类别Field;
            }
            set
            {
                this.人材机类别Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool 主要材料
        {
            get
            {
                return this.主要材料Field;
            }
            set
            {
                this.主要材料Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool 甲供材料
        {
            get
            {
                return this.甲供材料Field;
            }
            set
            {
                this.甲供材料Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 甲供材料Specified
        {
            get
            {
                return this.甲供材料FieldSpecified;
            }
            set
            {
                this.甲供材料FieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 招标材料
        {
            get
            {
                return this.招标材料Field;
            }
            set
            {
                this.招标材料Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool 招标材料Specified
        {
            get
            {
                return this.招标材料FieldSpecified;
            }
            set
            {
                this.招标材料FieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 备注
        {
            get
            {
                return this.备注Field;
            }
            set
            {
                this.备注Field = value;
            }
        }
    }
}
