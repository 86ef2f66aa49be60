namespace ServiceContract.drarolia.InputChiZhou.Highway.Data
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class 招标控制价
    {
        private string 招标人Field;

        private string 招标人纳税识别号Field;

        private string 招标法定代表人或其授权人Field;

        private string 招标法人或其授权人身份证号Field;

        private string 造价咨询人Field;

        private string 造价咨询人纳税识别号Field;

        private string 造价咨询人法定代表人或其授权人Field;

        private string 造价咨询法人或其授权人身份证号Field;

        private string 编制人Field;

        private string 编制人资格证号Field;

        private string 编制日期Field;

        private string 复核人Field;

        private string 复核人资格证号Field;

        private string 复核日期Field;

        private string 审核人Field;

        private string 审核人资格证号Field;

        private string 审核日期Field;

        private decimal 控制价总价Field;

        private string 工期Field;

        private string 质量要求Field;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标人
        {
            get
            {
                return 招标人Field;
            }
            set
            {
                招标人Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标人纳税识别号
        {
            get
            {
                return 招标人纳税识别号Field;
            }
            set
            {
                招标人纳税识别号Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标法定代表人或其授权人
        {
            get
            {
                return 招标法定代表人或其授权人Field;
            }
            set
            {
                招标法定代表人或其授权人Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标法人或其授权人身份证号
        {
            get
            {
                return 招标法人或其授权人身份证号Field;
            }
            set
            {
                招标法人或其授权人身份证号Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 造价咨询人
        {
            get
            {
                return 造价咨询人Field;
            }
            set
            {
                造价咨询人Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 造价咨询人纳税识别号
        {
            get
            {
                return 造价咨询人纳税识别号Field;
            }
            set
            {
                造价咨询人纳税识别号Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 造价咨询人法定代表人或其授权人
        {
            get
            {
                return 造价咨询人法定代表人或其授权人Field;
            }
            set
            {
                造价咨询人法定代表人或其授权人Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 造价咨询法人或其授权人身份证号
        {
            get
            {
                return 造价咨询法人或其授权人身份证号Field;
            }
            set
            {
                造价咨询法人或其授权人身份证号Field = value;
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
        public decimal 控制价总价
        {
            get
            {
                return 控制价总价Field;
            }
            set
            {
                控制价总价Field = value;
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
        public string 质量要求
        {
            get
            {
                return 质量要求Field;
            }
            set
            {
                质量要求Field = value;
            }
        }
    }
}
