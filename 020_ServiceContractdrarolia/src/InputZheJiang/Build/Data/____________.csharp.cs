namespace ServiceContract.drarolia.InputZheJiang.Build.Data
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class 建设项目竣工结算价信息表 {
        
        private string 发包人Field;
        
        private string 发包人法人或其授权人Field;
        
        private string 承包人Field;
        
        private string 承包人资质证号Field;
        
        private string 承包人法人或其授权人Field;
        
        private string 工程造价咨询人Field;
        
        private string 工程造价咨询人资质证号Field;
        
        private string 工程造价咨询人法人或其授权人Field;
        
        private int 中标价金额Field;
        
        private int 结算价金额Field;
        
        private string 编制人Field;
        
        private string 编制人资格证号Field;
        
        private string 编制时间Field;
        
        private string 复核人Field;
        
        private string 复核人资格证号Field;
        
        private string 复核时间Field;
        
        private string 备注Field;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 发包人 {
            get {
                return this.发包人Field;
            }
            set {
                this.发包人Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 发包人法人或其授权人 {
            get {
                return this.发包人法人或其授权人Field;
            }
            set {
                this.发包人法人或其授权人Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 承包人 {
            get {
                return this.承包人Field;
            }
            set {
                this.承包人Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 承包人资质证号 {
            get {
                return this.承包人资质证号Field;
            }
            set {
                this.承包人资质证号Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 承包人法人或其授权人 {
            get {
                return this.承包人法人或其授权人Field;
            }
            set {
                this.承包人法人或其授权人Field = value;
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
        public int 中标价金额 {
            get {
                return this.中标价金额Field;
            }
            set {
                this.中标价金额Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int 结算价金额 {
            get {
                return this.结算价金额Field;
            }
            set {
                this.结算价金额Field = value;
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
