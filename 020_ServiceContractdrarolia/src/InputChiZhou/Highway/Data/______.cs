namespace ServiceContract.drarolia.InputChiZhou.Highway.Data {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class 招标信息 {
        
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
        public string 招标人纳税识别号 {
            get {
                return this.招标人纳税识别号Field;
            }
            set {
                this.招标人纳税识别号Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标法定代表人或其授权人 {
            get {
                return this.招标法定代表人或其授权人Field;
            }
            set {
                this.招标法定代表人或其授权人Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标法人或其授权人身份证号 {
            get {
                return this.招标法人或其授权人身份证号Field;
            }
            set {
                this.招标法人或其授权人身份证号Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 造价咨询人 {
            get {
                return this.造价咨询人Field;
            }
            set {
                this.造价咨询人Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 造价咨询人纳税识别号 {
            get {
                return this.造价咨询人纳税识别号Field;
            }
            set {
                this.造价咨询人纳税识别号Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 造价咨询人法定代表人或其授权人 {
            get {
                return this.造价咨询人法定代表人或其授权人Field;
            }
            set {
                this.造价咨询人法定代表人或其授权人Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 造价咨询法人或其授权人身份证号 {
            get {
                return this.造价咨询法人或其授权人身份证号Field;
            }
            set {
                this.造价咨询法人或其授权人身份证号Field = value;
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
        public string 编制日期 {
            get {
                return this.编制日期Field;
            }
            set {
                this.编制日期Field = value;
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
        public string 复核日期 {
            get {
                return this.复核日期Field;
            }
            set {
                this.复核日期Field = value;
            }
        }
    }
}
