namespace ServiceContract.drarolia.InputChiZhou.Data {
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class JingJiBiao {

        private ZhaoBiaoXx zhaoBiaoXxField;

        private ZhaoBiaoKzjXx zhaoBiaoKzjXxField;

        private TouBiaoXx touBiaoXxField;

        private List<Dxgcxx> dxgcxxField;

        private string xmbhField;

        private string xmmcField;

        private string versionField;

        private JingJiBiaoJsfs jsfsField;

        private string jsdwField;

        private decimal zjzmjField;

        public JingJiBiao() {
            this.versionField = "1.0";
        }

        /// <remarks/>
        public ZhaoBiaoXx ZhaoBiaoXx {
            get {
                return this.zhaoBiaoXxField;
            }
            set {
                this.zhaoBiaoXxField = value;
            }
        }

        /// <remarks/>
        public ZhaoBiaoKzjXx ZhaoBiaoKzjXx {
            get {
                return this.zhaoBiaoKzjXxField;
            }
            set {
                this.zhaoBiaoKzjXxField = value;
            }
        }

        /// <remarks/>
        public TouBiaoXx TouBiaoXx {
            get {
                return this.touBiaoXxField;
            }
            set {
                this.touBiaoXxField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Dxgcxx")]
        public List<Dxgcxx> Dxgcxx {
            get {
                return this.dxgcxxField;
            }
            set {
                this.dxgcxxField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xmbh {
            get {
                return this.xmbhField;
            }
            set {
                this.xmbhField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xmmc {
            get {
                return this.xmmcField;
            }
            set {
                this.xmmcField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public JingJiBiaoJsfs Jsfs {
            get {
                return this.jsfsField;
            }
            set {
                this.jsfsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Jsdw {
            get {
                return this.jsdwField;
            }
            set {
                this.jsdwField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Zjzmj {
            get {
                return this.zjzmjField;
            }
            set {
                this.zjzmjField = value;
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
    public partial class ZhaoBiaoXx {

        private string zbrField;

        private string zxrField;

        private string zbrDbField;

        private string zxrDbField;

        private string bzrField;

        private string fhrField;

        private string bzRqField;

        private string fhRqField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Zbr {
            get {
                return this.zbrField;
            }
            set {
                this.zbrField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Zxr {
            get {
                return this.zxrField;
            }
            set {
                this.zxrField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ZbrDb {
            get {
                return this.zbrDbField;
            }
            set {
                this.zbrDbField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ZxrDb {
            get {
                return this.zxrDbField;
            }
            set {
                this.zxrDbField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Bzr {
            get {
                return this.bzrField;
            }
            set {
                this.bzrField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Fhr {
            get {
                return this.fhrField;
            }
            set {
                this.fhrField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string BzRq {
            get {
                return this.bzRqField;
            }
            set {
                this.bzRqField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FhRq {
            get {
                return this.fhRqField;
            }
            set {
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
    public partial class ZhaoBiaoKzjXx {

        private string zbrField;

        private string zxrField;

        private string zbrDbField;

        private string zxrDbField;

        private string bzrField;

        private string fhrField;

        private System.DateTime bzRqField;

        private System.DateTime fhRqField;

        private decimal zbkzjField;

        private string gqField;

        private string zlcnField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Zbr {
            get {
                return this.zbrField;
            }
            set {
                this.zbrField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Zxr {
            get {
                return this.zxrField;
            }
            set {
                this.zxrField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ZbrDb {
            get {
                return this.zbrDbField;
            }
            set {
                this.zbrDbField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ZxrDb {
            get {
                return this.zxrDbField;
            }
            set {
                this.zxrDbField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Bzr {
            get {
                return this.bzrField;
            }
            set {
                this.bzrField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Fhr {
            get {
                return this.fhrField;
            }
            set {
                this.fhrField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "date")]
        public System.DateTime BzRq {
            get {
                return this.bzRqField;
            }
            set {
                this.bzRqField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "date")]
        public System.DateTime FhRq {
            get {
                return this.fhRqField;
            }
            set {
                this.fhRqField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Zbkzj {
            get {
                return this.zbkzjField;
            }
            set {
                this.zbkzjField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "integer")]
        public string Gq {
            get {
                return this.gqField;
            }
            set {
                this.gqField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Zlcn {
            get {
                return this.zlcnField;
            }
            set {
                this.zlcnField = value;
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
    public partial class TouBiaoXx {

        private string zbrField;

        private string tbrField;

        private string tbrDbField;

        private string bzrField;

        private System.DateTime bzRqField;

        private decimal tbzjField;

        private string gqField;

        private decimal bzjField;

        private string zlcnField;

        private TouBiaoXxDblx dblxField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Zbr {
            get {
                return this.zbrField;
            }
            set {
                this.zbrField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Tbr {
            get {
                return this.tbrField;
            }
            set {
                this.tbrField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TbrDb {
            get {
                return this.tbrDbField;
            }
            set {
                this.tbrDbField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Bzr {
            get {
                return this.bzrField;
            }
            set {
                this.bzrField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "date")]
        public System.DateTime BzRq {
            get {
                return this.bzRqField;
            }
            set {
                this.bzRqField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Tbzj {
            get {
                return this.tbzjField;
            }
            set {
                this.tbzjField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "integer")]
        public string Gq {
            get {
                return this.gqField;
            }
            set {
                this.gqField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Bzj {
            get {
                return this.bzjField;
            }
            set {
                this.bzjField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Zlcn {
            get {
                return this.zlcnField;
            }
            set {
                this.zlcnField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public TouBiaoXxDblx Dblx {
            get {
                return this.dblxField;
            }
            set {
                this.dblxField = value;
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
    public partial class Dxgcxx {

        private List<Dwgcxx> dwgcxxField;

        private string dxgcmcField;

        private string dxgcbhField;

        private decimal jeField;

        private decimal bkjzfField;

        private decimal aqwmfField;

        private decimal zgjField;

        private decimal jzmjField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Dwgcxx")]
        public List<Dwgcxx> Dwgcxx {
            get {
                return this.dwgcxxField;
            }
            set {
                this.dwgcxxField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Dxgcmc {
            get {
                return this.dxgcmcField;
            }
            set {
                this.dxgcmcField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Dxgcbh {
            get {
                return this.dxgcbhField;
            }
            set {
                this.dxgcbhField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Je {
            get {
                return this.jeField;
            }
            set {
                this.jeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Bkjzf {
            get {
                return this.bkjzfField;
            }
            set {
                this.bkjzfField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Aqwmf {
            get {
                return this.aqwmfField;
            }
            set {
                this.aqwmfField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Zgj {
            get {
                return this.zgjField;
            }
            set {
                this.zgjField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Jzmj {
            get {
                return this.jzmjField;
            }
            set {
                this.jzmjField = value;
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
    public partial class Dwgcxx {

        private List<FywjMx> fywjField;

        private List<BkjzfMx> bkjzfField;

        private List<SjMx> sjField;

        private List<object> qdxmField;

        private Csxm csxmField;

        private List<QtxmMx> qtxmField;

        private List<ZljeMx> zljeField;

        private List<ClzgMx> clzgField;

        private List<ZygczgMx> zygczgField;

        private List<JrgBt> jrgField;

        private List<ZcbfwfMx> zcbfwfField;

        private List<FbrgyclMx> fbrgyclField;

        private object itemField;

        private List<RcjhzMx> rcjhzField;

        private string dwgcbhField;

        private string dwgcmcField;

        private DwgcxxZylb zylbField;

        private decimal jzmjField;

        private string softNameField;

        private string softNumField;

        private string dogNumField;

        private string machineKeyField;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("FywjMx", IsNullable = false)]
        public List<FywjMx> Fywj {
            get {
                return this.fywjField;
            }
            set {
                this.fywjField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("BkjzfMx", IsNullable = false)]
        public List<BkjzfMx> Bkjzf {
            get {
                return this.bkjzfField;
            }
            set {
                this.bkjzfField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("SjMx", IsNullable = false)]
        public List<SjMx> Sj {
            get {
                return this.sjField;
            }
            set {
                this.sjField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("QdBt", typeof(QdBt), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Qdmx", typeof(Qdmx), IsNullable = false)]
        public List<object> Qdxm {
            get {
                return this.qdxmField;
            }
            set {
                this.qdxmField = value;
            }
        }

        /// <remarks/>
        public Csxm Csxm {
            get {
                return this.csxmField;
            }
            set {
                this.csxmField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("QtxmMx", IsNullable = false)]
        public List<QtxmMx> Qtxm {
            get {
                return this.qtxmField;
            }
            set {
                this.qtxmField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ZljeMx", IsNullable = false)]
        public List<ZljeMx> Zlje {
            get {
                return this.zljeField;
            }
            set {
                this.zljeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ClzgMx", IsNullable = false)]
        public List<ClzgMx> Clzg {
            get {
                return this.clzgField;
            }
            set {
                this.clzgField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ZygczgMx", IsNullable = false)]
        public List<ZygczgMx> Zygczg {
            get {
                return this.zygczgField;
            }
            set {
                this.zygczgField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("JrgBt", IsNullable = false)]
        public List<JrgBt> Jrg {
            get {
                return this.jrgField;
            }
            set {
                this.jrgField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ZcbfwfMx", IsNullable = false)]
        public List<ZcbfwfMx> Zcbfwf {
            get {
                return this.zcbfwfField;
            }
            set {
                this.zcbfwfField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("FbrgyclMx", IsNullable = false)]
        public List<FbrgyclMx> Fbrgycl {
            get {
                return this.fbrgyclField;
            }
            set {
                this.fbrgyclField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CbrgyclCef", typeof(CbrgyclCef))]
        [System.Xml.Serialization.XmlElementAttribute("CbrgyclZsf", typeof(CbrgyclZsf))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("RcjhzMx", IsNullable = false)]
        public List<RcjhzMx> Rcjhz {
            get {
                return this.rcjhzField;
            }
            set {
                this.rcjhzField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Dwgcbh {
            get {
                return this.dwgcbhField;
            }
            set {
                this.dwgcbhField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Dwgcmc {
            get {
                return this.dwgcmcField;
            }
            set {
                this.dwgcmcField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public DwgcxxZylb Zylb {
            get {
                return this.zylbField;
            }
            set {
                this.zylbField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Jzmj {
            get {
                return this.jzmjField;
            }
            set {
                this.jzmjField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SoftName {
            get {
                return this.softNameField;
            }
            set {
                this.softNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SoftNum {
            get {
                return this.softNumField;
            }
            set {
                this.softNumField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DogNum {
            get {
                return this.dogNumField;
            }
            set {
                this.dogNumField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MachineKey {
            get {
                return this.machineKeyField;
            }
            set {
                this.machineKeyField = value;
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
    public partial class FywjMx {

        private string xhField;

        private string mcField;

        private decimal jeField;

        private decimal zgjField;

        private FywjMxFyxlb fyxlbField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xh {
            get {
                return this.xhField;
            }
            set {
                this.xhField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Mc {
            get {
                return this.mcField;
            }
            set {
                this.mcField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Je {
            get {
                return this.jeField;
            }
            set {
                this.jeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Zgj {
            get {
                return this.zgjField;
            }
            set {
                this.zgjField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public FywjMxFyxlb Fyxlb {
            get {
                return this.fyxlbField;
            }
            set {
                this.fyxlbField = value;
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
    public partial class BkjzfMx {

        private string xhField;

        private string bmField;

        private string mcField;

        private decimal qfjsField;

        private decimal flField;

        private decimal jeField;

        private BkjzfMxFyxlb fyxlbField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xh {
            get {
                return this.xhField;
            }
            set {
                this.xhField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Bm {
            get {
                return this.bmField;
            }
            set {
                this.bmField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Mc {
            get {
                return this.mcField;
            }
            set {
                this.mcField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Qfjs {
            get {
                return this.qfjsField;
            }
            set {
                this.qfjsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Fl {
            get {
                return this.flField;
            }
            set {
                this.flField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Je {
            get {
                return this.jeField;
            }
            set {
                this.jeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public BkjzfMxFyxlb Fyxlb {
            get {
                return this.fyxlbField;
            }
            set {
                this.fyxlbField = value;
            }
        }
    }
}
