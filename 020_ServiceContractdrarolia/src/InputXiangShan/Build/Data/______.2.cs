using System.Collections.Generic;

namespace ServiceContract.drarolia.InputXiangShan.Build.Data
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class 专业工程列表
    {
        /// <summary>
        /// 为绿化工程
        /// </summary>
        public bool IsGreening { get; set; }

        private List<工程项目费用汇总表记录> 工程项目费用汇总表Field;

        private 分部分项工程量清单表 分部分项工程量清单表Field;

        private 技术措施项目清单表 技术措施项目清单表Field;

        private List<专业人材机消耗量表记录> 专业人材机消耗量表Field;

        private List<人材机造价信息差额调整法表记录> 人材机造价信息差额调整法表Field;

        private List<人材机价格指数差额调整法表记录> 人材机价格指数差额调整法表Field;

        private List<标准费率明细表> 标准费率表Field;

        private string 专业工程代码Field;

        private string 专业工程名称Field;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("工程项目费用汇总表记录", IsNullable = false)]
        public List<工程项目费用汇总表记录> 工程项目费用汇总表
        {
            get
            {
                return this.工程项目费用汇总表Field;
            }
            set
            {
                this.工程项目费用汇总表Field = value;
            }
        }

        /// <remarks/>
        public 分部分项工程量清单表 分部分项工程量清单表
        {
            get
            {
                return this.分部分项工程量清单表Field;
            }
            set
            {
                this.分部分项工程量清单表Field = value;
            }
        }

        /// <remarks/>
        public 技术措施项目清单表 技术措施项目清单表
        {
            get
            {
                return this.技术措施项目清单表Field;
            }
            set
            {
                this.技术措施项目清单表Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("专业人材机消耗量表记录", IsNullable = false)]
        public List<专业人材机消耗量表记录> 专业人材机消耗量表
        {
            get
            {
                return this.专业人材机消耗量表Field;
            }
            set
            {
                this.专业人材机消耗量表Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("人材机造价信息差额调整法表记录", IsNullable = false)]
        public List<人材机造价信息差额调整法表记录> 人材机造价信息差额调整法表
        {
            get
            {
                return this.人材机造价信息差额调整法表Field;
            }
            set
            {
                this.人材机造价信息差额调整法表Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("人材机价格指数差额调整法表记录", IsNullable = false)]
        public List<人材机价格指数差额调整法表记录> 人材机价格指数差额调整法表
        {
            get
            {
                return this.人材机价格指数差额调整法表Field;
            }
            set
            {
                this.人材机价格指数差额调整法表Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("标准费率明细表", IsNullable = false)]
        public List<标准费率明细表> 标准费率表
        {
            get
            {
                return this.标准费率表Field;
            }
            set
            {
                this.标准费率表Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 专业工程代码
        {
            get
            {
                return this.专业工程代码Field;
            }
            set
            {
                this.专业工程代码Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 专业工程名称
        {
            get
            {
                return this.专业工程名称Field;
            }
            set
            {
                this.专业工程名称Field = value;
            }
        }
    }
}
