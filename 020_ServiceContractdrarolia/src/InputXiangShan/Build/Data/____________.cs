namespace ServiceContract.drarolia.InputXiangShan.Build.Data {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 建设项目招标控制价信息表 {
        
        private string 招标人Field;
        
        private string 招标人法人或其授权人Field;
        
        private string 工程造价咨询人Field;
        
        private string 工程造价咨询人资质证号Field;
        
        private string 工程造价咨询人法人或其授权人Field;
        
        private long 招标控制价金额Field;
        
        private string 编制人Field;
        
        private string 编制人资格证号Field;
        
        private string 编制时间Field;
        
        private string 复核人Field;
        
        private string 复核人资格证号Field;
        
        private string 复核时间Field;
        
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
        public string 招标人法人或其授权人 {
            get {
                return this.招标人法人或其授权人Field;
            }
            set {
                this.招标人法人或其授权人Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 工程造价咨询人 {
            get {
                return this.工程造价咨询人Field;
            }
            set {
                this.工程造价咨询人Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 工程造价咨询人资质证号 {
            get {
                return this.工程造价咨询人资质证号Field;
            }
            set {
                this.工程造价咨询人资质证号Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 工程造价咨询人法人或其授权人 {
            get {
                return this.工程造价咨询人法人或其授权人Field;
            }
            set {
                this.工程造价咨询人法人或其授权人Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long 招标控制价金额 {
            get {
                return this.招标控制价金额Field;
            }
            set {
                this.招标控制价金额Field = value;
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
        public string 复核人 {
            get {
                return this.复核人Field;
            }
            set {
                this.复核人Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 复核人资格证号 {
            get {
                return this.复核人资格证号Field;
            }
            set {
                this.复核人资格证号Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 复核时间 {
            get {
                return this.复核时间Field;
            }
            set {
                this.复核时间Field = value;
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
