namespace ServiceContract.drarolia.InputXiangShan.Build.Data {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 建设项目投标报价信息表 {
        
        private string 招标人Field;
        
        private string 投标人Field;
        
        private string 投标人资质证号Field;
        
        private int 工期Field;
        
        private int 投标总价Field;
        
        private string 质量承诺Field;
        
        private int 投标保证金Field;
        
        private string 担保类型Field;
        
        private string 项目经理或注册建造师Field;
        
        private string 项目经理或注册建造师资格证号Field;
        
        private string 投标人法人或其授权人Field;
        
        private string 编制人Field;
        
        private string 编制人资格证号Field;
        
        private string 编制时间Field;
        
        private string 电脑机器码Field;
        
        private string 备注Field;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标人 {
            get {
                return this.招标人Field;
            }
            set {
                this.招标人Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 投标人 {
            get {
                return this.投标人Field;
            }
            set {
                this.投标人Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 投标人资质证号 {
            get {
                return this.投标人资质证号Field;
            }
            set {
                this.投标人资质证号Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 工期 {
            get {
                return this.工期Field;
            }
            set {
                this.工期Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 投标总价 {
            get {
                return this.投标总价Field;
            }
            set {
                this.投标总价Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 质量承诺 {
            get {
                return this.质量承诺Field;
            }
            set {
                this.质量承诺Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 投标保证金 {
            get {
                return this.投标保证金Field;
            }
            set {
                this.投标保证金Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 担保类型 {
            get {
                return this.担保类型Field;
            }
            set {
                this.担保类型Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 项目经理或注册建造师 {
            get {
                return this.项目经理或注册建造师Field;
            }
            set {
                this.项目经理或注册建造师Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 项目经理或注册建造师资格证号 {
            get {
                return this.项目经理或注册建造师资格证号Field;
            }
            set {
                this.项目经理或注册建造师资格证号Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 投标人法人或其授权人 {
            get {
                return this.投标人法人或其授权人Field;
            }
            set {
                this.投标人法人或其授权人Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制人 {
            get {
                return this.编制人Field;
            }
            set {
                this.编制人Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制人资格证号 {
            get {
                return this.编制人资格证号Field;
            }
            set {
                this.编制人资格证号Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制时间 {
            get {
                return this.编制时间Field;
            }
            set {
                this.编制时间Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 电脑机器码 {
            get {
                return this.电脑机器码Field;
            }
            set {
                this.电脑机器码Field = value;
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
