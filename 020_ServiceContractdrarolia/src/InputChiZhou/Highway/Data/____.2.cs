namespace ServiceContract.drarolia.InputChiZhou.Highway.Data
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class 投标信息
    {

        private string 投标人Field;

        private string 投标人纳税识别号Field;

        private string 投标人法定代表或其授权人Field;

        private string 投标人法人或其授权人身份证号Field;

        private string 编制人Field;

        private string 编制人资格证号Field;

        private string 编制日期Field;

        private string 复核人Field;

        private string 复核人资格证号Field;

        private string 复核日期Field;

        private string 审核人Field;

        private string 审核人资格证号Field;

        private string 审核日期Field;

        private decimal 投标总价Field;

        private string 工期Field;

        private decimal 投标担保金额Field;

        private string 质量承诺Field;

        private 投标信息投标担保方式 投标担保方式Field;

        private string 造价软件品牌Field;

        private string 造价软件版本Field;

        private string 造价软件加密锁编号Field;

        private string 计算机硬件信息Field;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 投标人
        {
            get
            {
                return 投标人Field;
            }
            set
            {
                投标人Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 投标人纳税识别号
        {
            get
            {
                return 投标人纳税识别号Field;
            }
            set
            {
                投标人纳税识别号Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 投标人法定代表或其授权人
        {
            get
            {
                return 投标人法定代表或其授权人Field;
            }
            set
            {
                投标人法定代表或其授权人Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 投标人法人或其授权人身份证号
        {
            get
            {
                return 投标人法人或其授权人身份证号Field;
            }
            set
            {
                投标人法人或其授权人身份证号Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制人
        {
            get
            {
                return 编制人Field;
            }
            set
            {
                编制人Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制人资格证号
        {
            get
            {
                return 编制人资格证号Field;
            }
            set
            {
                编制人资格证号Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制日期
        {
            get
            {
                return 编制日期Field;
            }
            set
            {
                编制日期Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 复核人
        {
            get
            {
                return 复核人Field;
            }
            set
            {
                复核人Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 复核人资格证号
        {
            get
            {
                return 复核人资格证号Field;
            }
            set
            {
                复核人资格证号Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 复核日期
        {
            get
            {
                return 复核日期Field;
            }
            set
            {
                复核日期Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 审核人
        {
            get
            {
                return 审核人Field;
            }
            set
            {
                审核人Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 审核人资格证号
        {
            get
            {
                return 审核人资格证号Field;
            }
            set
            {
                审核人资格证号Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 审核日期
        {
            get
            {
                return 审核日期Field;
            }
            set
            {
                审核日期Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 投标总价
        {
            get
            {
                return 投标总价Field;
            }
            set
            {
                投标总价Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 工期
        {
            get
            {
                return 工期Field;
            }
            set
            {
                工期Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 投标担保金额
        {
            get
            {
                return 投标担保金额Field;
            }
            set
            {
                投标担保金额Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 质量承诺
        {
            get
            {
                return 质量承诺Field;
            }
            set
            {
                质量承诺Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public 投标信息投标担保方式 投标担保方式
        {
            get
            {
                return 投标担保方式Field;
            }
            set
            {
                投标担保方式Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 造价软件品牌
        {
            get
            {
                return 造价软件品牌Field;
            }
            set
            {
                造价软件品牌Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 造价软件版本
        {
            get
            {
                return 造价软件版本Field;
            }
            set
            {
                造价软件版本Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 造价软件加密锁编号
        {
            get
            {
                return 造价软件加密锁编号Field;
            }
            set
            {
                造价软件加密锁编号Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 计算机硬件信息
        {
            get
            {
                return 计算机硬件信息Field;
            }
            set
            {
                计算机硬件信息Field = value;
            }
        }
    }
}
