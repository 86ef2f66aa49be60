namespace ServiceContract.drarolia.InputZheJiang.Build.Data
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class 单位工程列表
    {

        private List<单位人材机消耗量表记录> 单位人材机消耗量表Field;

        private List<专业工程列表> 专业工程列表Field;

        private string 单位工程代码Field;

        private string 单位工程名称Field;

        [System.Xml.Serialization.XmlArrayItemAttribute("单位人材机消耗量表记录", IsNullable = false)]
        public List<单位人材机消耗量表记录> 单位人材机消耗量表
        {
            get
            {
                return this.单位人材机消耗量表Field;
            }
            set
            {
                this.单位人材机消耗量表Field = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("专业工程列表")]
        public List<专业工程列表> 专业工程列表
        {
            get
            {
                return this.专业工程列表Field;
            }
            set
            {
                this.专业工程列表Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 单位工程代码
        {
            get
            {
                return this.单位工程代码Field;
            }
            set
            {
                this.单位工程代码Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 单位工程名称
        {
            get
            {
                return this.单位工程名称Field;
            }
            set
            {
                this.单位工程名称Field = value;
            }
        }
    }
}
