namespace ServiceContract.drarolia.InputChiZhou.Water.Data
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class ZaoJiaWenJian
    {

        private ZhaoBiaoXx zhaoBiaoXxField;

        private TouBiaoXianJiaXx touBiaoXianJiaXxField;

        private TouBiaoXx touBiaoXxField;

        private Gczjxx gczjxxField;

        private Jyxx jyxxField;

        private string xmbhField;

        private string xmmcField;

        private ZaoJiaWenJianCzzt czztField;

        private ZaoJiaWenJianJsfs jsfsField;

        private string versionField;

        public ZaoJiaWenJian()
        {
            this.versionField = "4.0";
        }

        /// <remarks/>
        public ZhaoBiaoXx ZhaoBiaoXx
        {
            get
            {
                return this.zhaoBiaoXxField;
            }
            set
            {
                this.zhaoBiaoXxField = value;
            }
        }

        /// <remarks/>
        public TouBiaoXianJiaXx TouBiaoXianJiaXx
        {
            get
            {
                return this.touBiaoXianJiaXxField;
            }
            set
            {
                this.touBiaoXianJiaXxField = value;
            }
        }

        /// <remarks/>
        public TouBiaoXx TouBiaoXx
        {
            get
            {
                return this.touBiaoXxField;
            }
            set
            {
                this.touBiaoXxField = value;
            }
        }

        /// <remarks/>
        public Gczjxx Gczjxx
        {
            get
            {
                return this.gczjxxField;
            }
            set
            {
                this.gczjxxField = value;
            }
        }

        /// <remarks/>
        public Jyxx Jyxx
        {
            get
            {
                return this.jyxxField;
            }
            set
            {
                this.jyxxField = value;
            }
        }


        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xmbh
        {
            get
            {
                return this.xmbhField;
            }
            set
            {
                this.xmbhField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xmmc
        {
            get
            {
                return this.xmmcField;
            }
            set
            {
                this.xmmcField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ZaoJiaWenJianCzzt Czzt
        {
            get
            {
                return this.czztField;
            }
            set
            {
                this.czztField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ZaoJiaWenJianJsfs Jsfs
        {
            get
            {
                return this.jsfsField;
            }
            set
            {
                this.jsfsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class ZhaoBiaoXx
    {

        private string zbrField;

        private string zbrDbField;

        private string zxrField;

        private string zxDbField;

        private string bzrField;

        private string dljgField;

        private string dlDbField;

        private System.DateTime bzRqField;

        private string fhrField;

        private System.DateTime fhRqField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Zbr
        {
            get
            {
                return this.zbrField;
            }
            set
            {
                this.zbrField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ZbrDb
        {
            get
            {
                return this.zbrDbField;
            }
            set
            {
                this.zbrDbField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Zxr
        {
            get
            {
                return this.zxrField;
            }
            set
            {
                this.zxrField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ZxDb
        {
            get
            {
                return this.zxDbField;
            }
            set
            {
                this.zxDbField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Bzr
        {
            get
            {
                return this.bzrField;
            }
            set
            {
                this.bzrField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Dljg
        {
            get
            {
                return this.dljgField;
            }
            set
            {
                this.dljgField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DlDb
        {
            get
            {
                return this.dlDbField;
            }
            set
            {
                this.dlDbField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "date")]
        public System.DateTime BzRq
        {
            get
            {
                return this.bzRqField;
            }
            set
            {
                this.bzRqField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Fhr
        {
            get
            {
                return this.fhrField;
            }
            set
            {
                this.fhrField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "date")]
        public System.DateTime FhRq
        {
            get
            {
                return this.fhRqField;
            }
            set
            {
                this.fhRqField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class TouBiaoXianJiaXx
    {

        private string zbrField;

        private string zbrDbField;

        private string zxrField;

        private string zxDbField;

        private string bzrField;

        private System.DateTime bzRqField;

        private decimal jeField;

        private string fhrField;

        private System.DateTime fhRqField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Zbr
        {
            get
            {
                return this.zbrField;
            }
            set
            {
                this.zbrField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ZbrDb
        {
            get
            {
                return this.zbrDbField;
            }
            set
            {
                this.zbrDbField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Zxr
        {
            get
            {
                return this.zxrField;
            }
            set
            {
                this.zxrField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ZxDb
        {
            get
            {
                return this.zxDbField;
            }
            set
            {
                this.zxDbField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Bzr
        {
            get
            {
                return this.bzrField;
            }
            set
            {
                this.bzrField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "date")]
        public System.DateTime BzRq
        {
            get
            {
                return this.bzRqField;
            }
            set
            {
                this.bzRqField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Je
        {
            get
            {
                return this.jeField;
            }
            set
            {
                this.jeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Fhr
        {
            get
            {
                return this.fhrField;
            }
            set
            {
                this.fhrField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "date")]
        public System.DateTime FhRq
        {
            get
            {
                return this.fhRqField;
            }
            set
            {
                this.fhRqField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class TouBiaoXx
    {

        private string tbrField;

        private string tbrDbField;

        private string bzrField;

        private System.DateTime bzRqField;

        private decimal tbzjField;

        private string gqField;

        private decimal bzjField;

        private string zlbzField;

        private TouBiaoXxDblx dblxField;

        private string xmjlField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Tbr
        {
            get
            {
                return this.tbrField;
            }
            set
            {
                this.tbrField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TbrDb
        {
            get
            {
                return this.tbrDbField;
            }
            set
            {
                this.tbrDbField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Bzr
        {
            get
            {
                return this.bzrField;
            }
            set
            {
                this.bzrField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "date")]
        public System.DateTime BzRq
        {
            get
            {
                return this.bzRqField;
            }
            set
            {
                this.bzRqField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Tbzj
        {
            get
            {
                return this.tbzjField;
            }
            set
            {
                this.tbzjField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Gq
        {
            get
            {
                return this.gqField;
            }
            set
            {
                this.gqField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Bzj
        {
            get
            {
                return this.bzjField;
            }
            set
            {
                this.bzjField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Zlbz
        {
            get
            {
                return this.zlbzField;
            }
            set
            {
                this.zlbzField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public TouBiaoXxDblx Dblx
        {
            get
            {
                return this.dblxField;
            }
            set
            {
                this.dblxField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xmjl
        {
            get
            {
                return this.xmjlField;
            }
            set
            {
                this.xmjlField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Gczjxx
    {

        private System.Collections.Generic.List<GcxmzjMx> gcxmzjbField;

        private System.Collections.Generic.List<FxbjhlxMx> fxbjhlxField;

        private System.Collections.Generic.List<GcflbMx> gcflbField;

        private System.Collections.Generic.List<object> qdxmField;

        private System.Collections.Generic.List<object> csxmField;

        private System.Collections.Generic.List<QtxmMx> qtxmField;

        private System.Collections.Generic.List<JrgMx> jrgxmField;

        private System.Collections.Generic.List<TbhntclMx> tbhntclField;

        private System.Collections.Generic.List<TbjcdjMx> tbjcdjField;

        private System.Collections.Generic.List<ZbgyclMx> zbgyclField;

        private System.Collections.Generic.List<RcjhzMx> rcjhzField;

        private System.Collections.Generic.List<ZbtgjxMx> zbtgjxField;

        private System.Collections.Generic.List<TbzbjxMx> tbzbjxField;

        private System.Collections.Generic.List<Zjfj> zjfjZbField;

        private System.Collections.Generic.List<YjbgMx> yjbgField;

        private string bdmcField;

        private decimal jeField;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("GcxmzjMx", IsNullable = false)]
        public System.Collections.Generic.List<GcxmzjMx> Gcxmzjb
        {
            get
            {
                return this.gcxmzjbField;
            }
            set
            {
                this.gcxmzjbField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("FxbjhlxMx", IsNullable = false)]
        public System.Collections.Generic.List<FxbjhlxMx> Fxbjhlx
        {
            get
            {
                return this.fxbjhlxField;
            }
            set
            {
                this.fxbjhlxField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("GcflbMx", IsNullable = false)]
        public System.Collections.Generic.List<GcflbMx> Gcflb
        {
            get
            {
                return this.gcflbField;
            }
            set
            {
                this.gcflbField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("QdBt", typeof(QdBt), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Qdmx", typeof(Qdmx), IsNullable = false)]
        public System.Collections.Generic.List<object> Qdxm
        {
            get
            {
                return this.qdxmField;
            }
            set
            {
                this.qdxmField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("CsxmBt", typeof(CsxmBt), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("CsxmMx", typeof(CsxmMx), IsNullable = false)]
        public System.Collections.Generic.List<object> Csxm
        {
            get
            {
                return this.csxmField;
            }
            set
            {
                this.csxmField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("QtxmMx", IsNullable = false)]
        public System.Collections.Generic.List<QtxmMx> Qtxm
        {
            get
            {
                return this.qtxmField;
            }
            set
            {
                this.qtxmField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("JrgMx", IsNullable = false)]
        public System.Collections.Generic.List<JrgMx> Jrgxm
        {
            get
            {
                return this.jrgxmField;
            }
            set
            {
                this.jrgxmField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("TbhntclMx", IsNullable = false)]
        public System.Collections.Generic.List<TbhntclMx> Tbhntcl
        {
            get
            {
                return this.tbhntclField;
            }
            set
            {
                this.tbhntclField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("TbjcdjMx", IsNullable = false)]
        public System.Collections.Generic.List<TbjcdjMx> Tbjcdj
        {
            get
            {
                return this.tbjcdjField;
            }
            set
            {
                this.tbjcdjField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ZbgyclMx", IsNullable = false)]
        public System.Collections.Generic.List<ZbgyclMx> Zbgycl
        {
            get
            {
                return this.zbgyclField;
            }
            set
            {
                this.zbgyclField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("RcjhzMx", IsNullable = false)]
        public System.Collections.Generic.List<RcjhzMx> Rcjhz
        {
            get
            {
                return this.rcjhzField;
            }
            set
            {
                this.rcjhzField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ZbtgjxMx", IsNullable = false)]
        public System.Collections.Generic.List<ZbtgjxMx> Zbtgjx
        {
            get
            {
                return this.zbtgjxField;
            }
            set
            {
                this.zbtgjxField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("TbzbjxMx", IsNullable = false)]
        public System.Collections.Generic.List<TbzbjxMx> Tbzbjx
        {
            get
            {
                return this.tbzbjxField;
            }
            set
            {
                this.tbzbjxField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Zjfj", IsNullable = false)]
        public System.Collections.Generic.List<Zjfj> ZjfjZb
        {
            get
            {
                return this.zjfjZbField;
            }
            set
            {
                this.zjfjZbField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("YjbgMx", IsNullable = false)]
        public System.Collections.Generic.List<YjbgMx> Yjbg
        {
            get
            {
                return this.yjbgField;
            }
            set
            {
                this.yjbgField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Bdmc
        {
            get
            {
                return this.bdmcField;
            }
            set
            {
                this.bdmcField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Je
        {
            get
            {
                return this.jeField;
            }
            set
            {
                this.jeField = value;
            }
        }
    }


}
