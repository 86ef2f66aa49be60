using System.Xml.Serialization;

namespace ServiceContract.drarolia.InputZheJiang.HighWay21.Data
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class 投标信息
    {

        private string 投标人Field;

        private string 投标人法人或其授权人Field;

        private string 投标人资质证号Field;

        private string 总工期日历天Field;

        private decimal 投标总价Field;

        private string 投标下浮率Field;

        private string 投标报价说明Field;

        private string 质量承诺Field;

        private string 投标保证金Field;

        private string 项目经理或项目负责人Field;

        private string 项目经理或项目负责人资格证号Field;

        private string 造价软件品牌Field;

        private string 造价软件版本Field;

        private string 造价软件加密锁编号Field;

        private string 计算机硬件信息Field;

        private string 备注Field;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 投标人
        {
            get
            {
                return this.投标人Field;
            }
            set
            {
                this.投标人Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 投标人法人或其授权人
        {
            get
            {
                return this.投标人法人或其授权人Field;
            }
            set
            {
                this.投标人法人或其授权人Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 投标人资质证号
        {
            get
            {
                return this.投标人资质证号Field;
            }
            set
            {
                this.投标人资质证号Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 总工期日历天
        {
            get
            {
                return this.总工期日历天Field;
            }
            set
            {
                this.总工期日历天Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 投标总价
        {
            get
            {
                return this.投标总价Field;
            }
            set
            {
                this.投标总价Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 投标下浮率
        {
            get
            {
                return this.投标下浮率Field;
            }
            set
            {
                this.投标下浮率Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 投标报价说明
        {
            get
            {
                return this.投标报价说明Field;
            }
            set
            {
                this.投标报价说明Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 质量承诺
        {
            get
            {
                return this.质量承诺Field;
            }
            set
            {
                this.质量承诺Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 投标保证金
        {
            get
            {
                return this.投标保证金Field;
            }
            set
            {
                this.投标保证金Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 项目经理或项目负责人
        {
            get
            {
                return this.项目经理或项目负责人Field;
            }
            set
            {
                this.项目经理或项目负责人Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 项目经理或项目负责人资格证号
        {
            get
            {
                return this.项目经理或项目负责人资格证号Field;
            }
            set
            {
                this.项目经理或项目负责人资格证号Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 造价软件品牌
        {
            get
            {
                return this.造价软件品牌Field;
            }
            set
            {
                this.造价软件品牌Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 造价软件版本
        {
            get
            {
                return this.造价软件版本Field;
            }
            set
            {
                this.造价软件版本Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 造价软件加密锁编号
        {
            get
            {
                return this.造价软件加密锁编号Field;
            }
            set
            {
                this.造价软件加密锁编号Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 计算机硬件信息
        {
            get
            {
                return this.计算机硬件信息Field;
            }
            set
            {
                this.计算机硬件信息Field = value;
            }
        }

        /// <remarks/>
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
