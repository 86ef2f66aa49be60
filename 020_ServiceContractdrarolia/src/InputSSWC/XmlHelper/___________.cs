namespace ServiceContract.drarolia.InputSSWC.XmlHelper {
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class 水利项目投标报价信息表 {
        
        private string 投标人Field;
        
        private string 投标人法人或其授权人Field;
        
        private string 投标人资质证号Field;
        
        private string 工期日历天Field;
        
        private decimal 投标总价Field;
        
        private string 投标下浮率Field;
        
        private string 投标报价说明Field;
        
        private string 质量承诺Field;
        
        private string 投标保证金Field;
        
        private string 项目经理或项目负责人Field;
        
        private string 项目经理或项目负责人资格证号Field;
        
        private string 技术负责人Field;
        
        private string 技术负责人资格证号Field;
        
        private string 质量负责人Field;
        
        private string 质量负责人资格证号Field;
        
        private string 安全负责人Field;
        
        private string 安全负责人资格证号Field;
        
        private string 安全员资格证号Field;
        
        private string 安全员Field;
        
        private string 质检员Field;
        
        private string 质检员资格证号Field;
        
        private string 施工员Field;
        
        private string 施工员资格证号Field;
        
        private string 造价工程师Field;
        
        private string 造价工程师资格证号Field;
        
        private string 编制时间Field;
        
        private string 硬件信息1Field;
        
        private string 硬件信息2Field;

        private string 备注Field;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 投标人 {
            get {
                return this.投标人Field;
            }
            set {
                this.投标人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 投标人法人或其授权人 {
            get {
                return this.投标人法人或其授权人Field;
            }
            set {
                this.投标人法人或其授权人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 投标人资质证号 {
            get {
                return this.投标人资质证号Field;
            }
            set {
                this.投标人资质证号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("工期-日历天")]
        public string 工期日历天 {
            get {
                return this.工期日历天Field;
            }
            set {
                this.工期日历天Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal 投标总价 {
            get {
                return this.投标总价Field;
            }
            set {
                this.投标总价Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 投标下浮率 {
            get {
                return this.投标下浮率Field;
            }
            set {
                this.投标下浮率Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 投标报价说明 {
            get {
                return this.投标报价说明Field;
            }
            set {
                this.投标报价说明Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 质量承诺 {
            get {
                return this.质量承诺Field;
            }
            set {
                this.质量承诺Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 投标保证金 {
            get {
                return this.投标保证金Field;
            }
            set {
                this.投标保证金Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 项目经理或项目负责人 {
            get {
                return this.项目经理或项目负责人Field;
            }
            set {
                this.项目经理或项目负责人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 项目经理或项目负责人资格证号 {
            get {
                return this.项目经理或项目负责人资格证号Field;
            }
            set {
                this.项目经理或项目负责人资格证号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 技术负责人 {
            get {
                return this.技术负责人Field;
            }
            set {
                this.技术负责人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 技术负责人资格证号 {
            get {
                return this.技术负责人资格证号Field;
            }
            set {
                this.技术负责人资格证号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 质量负责人 {
            get {
                return this.质量负责人Field;
            }
            set {
                this.质量负责人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 质量负责人资格证号 {
            get {
                return this.质量负责人资格证号Field;
            }
            set {
                this.质量负责人资格证号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 安全负责人 {
            get {
                return this.安全负责人Field;
            }
            set {
                this.安全负责人Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 安全负责人资格证号 {
            get {
                return this.安全负责人资格证号Field;
            }
            set {
                this.安全负责人资格证号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 安全员资格证号 {
            get {
                return this.安全员资格证号Field;
            }
            set {
                this.安全员资格证号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 安全员 {
            get {
                return this.安全员Field;
            }
            set {
                this.安全员Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 质检员 {
            get {
                return this.质检员Field;
            }
            set {
                this.质检员Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 质检员资格证号 {
            get {
                return this.质检员资格证号Field;
            }
            set {
                this.质检员资格证号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 施工员 {
            get {
                return this.施工员Field;
            }
            set {
                this.施工员Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 施工员资格证号 {
            get {
                return this.施工员资格证号Field;
            }
            set {
                this.施工员资格证号Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 造价工程师 {
            get {
                return this.造价工程师Field;
            }
            set {
                this.造价工程师Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 造价工程师资格证号 {
            get {
                return this.造价工程师资格证号Field;
            }
            set {
                this.造价工程师资格证号Field = value;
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
        public string 硬件信息1 {
            get {
                return this.硬件信息1Field;
            }
            set {
                this.硬件信息1Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string 硬件信息2 {
            get {
                return this.硬件信息2Field;
            }
            set {
                this.硬件信息2Field = value;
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
