namespace ServiceContract.drarolia.InputSSWC.XmlHelper {
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class 水利项目招标信息表 {
        
        private string 招标人Field;
        
        private string 招标人法人或其授权人Field;
        
        private string 编制单位Field;
        
        private string 编制人Field;
        
        private string 编制人资格证号Field;
        
        private string 编制时间Field;
        
        private string 编制说明Field;
        
        private string 招标代理机构Field;
        
        private string 招标代理机构资质证号Field;
        
        private string 招标范围Field;
        
        private string 招标总工期日历天Field;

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
        public string 招标代理机构 {
            get {
                return this.招标代理机构Field;
            }
            set {
                this.招标代理机构Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标代理机构资质证号 {
            get {
                return this.招标代理机构资质证号Field;
            }
            set {
                this.招标代理机构资质证号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 招标范围 {
            get {
                return this.招标范围Field;
            }
            set {
                this.招标范围Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("招标总工期-日历天")]
        public string 招标总工期日历天 {
            get {
                return this.招标总工期日历天Field;
            }
            set {
                this.招标总工期日历天Field = value;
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
