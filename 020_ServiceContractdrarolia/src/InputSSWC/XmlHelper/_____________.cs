namespace ServiceContract.drarolia.InputSSWC.XmlHelper {
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class 水利项目最高投标限价信息表 {
        
        private string 招标人Field;
        
        private string 招标人法人或其授权人Field;
        
        private string 编制单位Field;
        
        private string 编制人Field;
        
        private string 编制人资格证号Field;
        
        private string 编制时间Field;
        
        private string 编制说明Field;
        
        private string 审定人Field;
        
        private string 审定人资格证书号Field;
        
        private string 审核人Field;
        
        private string 审核人资格证书号Field;
        
        private string 复核时间Field;
        
        private decimal 最高投标限价金额Field;

        private string 备注Field;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标人 {
            get {
                return this.招标人Field;
            }
            set {
                this.招标人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标人法人或其授权人 {
            get {
                return this.招标人法人或其授权人Field;
            }
            set {
                this.招标人法人或其授权人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制单位 {
            get {
                return this.编制单位Field;
            }
            set {
                this.编制单位Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制人 {
            get {
                return this.编制人Field;
            }
            set {
                this.编制人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制人资格证号 {
            get {
                return this.编制人资格证号Field;
            }
            set {
                this.编制人资格证号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制时间 {
            get {
                return this.编制时间Field;
            }
            set {
                this.编制时间Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 编制说明 {
            get {
                return this.编制说明Field;
            }
            set {
                this.编制说明Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 审定人 {
            get {
                return this.审定人Field;
            }
            set {
                this.审定人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 审定人资格证书号 {
            get {
                return this.审定人资格证书号Field;
            }
            set {
                this.审定人资格证书号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 审核人 {
            get {
                return this.审核人Field;
            }
            set {
                this.审核人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 审核人资格证书号 {
            get {
                return this.审核人资格证书号Field;
            }
            set {
                this.审核人资格证书号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 复核时间 {
            get {
                return this.复核时间Field;
            }
            set {
                this.复核时间Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 最高投标限价金额 {
            get {
                return this.最高投标限价金额Field;
            }
            set {
                this.最高投标限价金额Field = value;
            }
        }
        
        /// <remarks/>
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
