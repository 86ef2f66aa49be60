using System.Xml.Serialization;

#pragma warning disable 1591

namespace ServiceContract.drarolia.InputChiZhou.Water.Data {
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FxbjhlxMx {
        private string xhField;

        private string xmbmField;

        private string fxGcMcField;

        private string dwField;

        private decimal jeField;

        private string bzField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xh {
            get {
                return this.xhField;
            }
            set {
                this.xhField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xmbm {
            get {
                return this.xmbmField;
            }
            set {
                this.xmbmField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FxGcMc {
            get {
                return this.fxGcMcField;
            }
            set {
                this.fxGcMcField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Dw {
            get {
                return this.dwField;
            }
            set {
                this.dwField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Je {
            get {
                return this.jeField;
            }
            set {
                this.jeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Bz {
            get {
                return this.bzField;
            }
            set {
                this.bzField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GcflbMx {
        private string xhField;

        private string gclbField;

        private decimal qtzjfField;

        private decimal jjfField;

        private decimal lrField;

        private decimal sjField;

        private decimal qtField;

        private decimal fy1Field;

        private bool fy1FieldSpecified;

        private decimal fy2Field;

        private bool fy2FieldSpecified;

        private decimal fy3Field;

        private bool fy3FieldSpecified;

        private string bzField;

        private GcflbMxLB lbField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xh {
            get {
                return this.xhField;
            }
            set {
                this.xhField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Gclb {
            get {
                return this.gclbField;
            }
            set {
                this.gclbField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Qtzjf {
            get {
                return this.qtzjfField;
            }
            set {
                this.qtzjfField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Jjf {
            get {
                return this.jjfField;
            }
            set {
                this.jjfField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Lr {
            get {
                return this.lrField;
            }
            set {
                this.lrField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Sj {
            get {
                return this.sjField;
            }
            set {
                this.sjField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Qt {
            get {
                return this.qtField;
            }
            set {
                this.qtField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Fy1 {
            get {
                return this.fy1Field;
            }
            set {
                this.fy1Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Fy1Specified {
            get {
                return this.fy1FieldSpecified;
            }
            set {
                this.fy1FieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Fy2 {
            get {
                return this.fy2Field;
            }
            set {
                this.fy2Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Fy2Specified {
            get {
                return this.fy2FieldSpecified;
            }
            set {
                this.fy2FieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Fy3 {
            get {
                return this.fy3Field;
            }
            set {
                this.fy3Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Fy3Specified {
            get {
                return this.fy3FieldSpecified;
            }
            set {
                this.fy3FieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Bz {
            get {
                return this.bzField;
            }
            set {
                this.bzField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public GcflbMxLB Lb {
            get {
                return this.lbField;
            }
            set {
                this.lbField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class QdBt {
        private System.Collections.Generic.List<object> itemsField;

        private string xhField;

        private string xmbmField;

        private string xmmcField;

        private decimal jzHjField;

        private decimal sbfhjField;

        private decimal azfhjField;

        private string htjstkField;

        private decimal cchField;

        private QdBtZylb zylbField;

        private string bzField;

        private bool xpsField;

        private bool zjfjField;

        private bool yjbgField;

        [System.Xml.Serialization.XmlElementAttribute("QdBt", typeof(QdBt))]
        [System.Xml.Serialization.XmlElementAttribute("Qdmx", typeof(Qdmx))]
        public System.Collections.Generic.List<object> Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xh {
            get {
                return this.xhField;
            }
            set {
                this.xhField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xmbm {
            get {
                return this.xmbmField;
            }
            set {
                this.xmbmField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xmmc {
            get {
                return this.xmmcField;
            }
            set {
                this.xmmcField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal JzHj {
            get {
                return this.jzHjField;
            }
            set {
                this.jzHjField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Sbfhj {
            get {
                return this.sbfhjField;
            }
            set {
                this.sbfhjField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Azfhj {
            get {
                return this.azfhjField;
            }
            set {
                this.azfhjField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Htjstk {
            get {
                return this.htjstkField;
            }
            set {
                this.htjstkField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Cch {
            get {
                return this.cchField;
            }
            set {
                this.cchField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public QdBtZylb Zylb {
            get {
                return this.zylbField;
            }
            set {
                this.zylbField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Bz {
            get {
                return this.bzField;
            }
            set {
                this.bzField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Xps {
            get {
                return this.xpsField;
            }
            set {
                this.xpsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Zjfj {
            get {
                return this.zjfjField;
            }
            set {
                this.zjfjField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Yjbg {
            get {
                return this.yjbgField;
            }
            set {
                this.yjbgField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Qdmx {
        private System.Collections.Generic.List<QdxdezjMx> qdxdezjField;

        private System.Collections.Generic.List<QdxrcjhlMx> qdxrcjhlField;

        private System.Collections.Generic.List<ZhdjZcMx> zhdjZcField;

        private string xhField;

        private string xmbmField;

        private string xmmcField;

        private string dwField;

        private decimal slField;

        private decimal rgfField;

        private decimal clfField;

        private decimal jxfField;

        private decimal qtzjfField;

        private decimal jjfField;

        private decimal lrField;

        private decimal clbcField;

        private decimal wjjclfField;

        private decimal qtfyField;

        private decimal sjField;

        private decimal jzDjField;

        private decimal sbfdjField;

        private decimal azfdjField;

        private decimal jzHjField;

        private decimal sbfhjField;

        private decimal azfhjField;

        private string htjstkField;

        private QdmxZylb zylbField;

        private string bzField;

        private string sgffField;

        private bool xpsField;

        private bool zjfjField;

        private bool yjbgField;

        [System.Xml.Serialization.XmlArrayItemAttribute("QdxdezjMx", IsNullable=false)]
        public System.Collections.Generic.List<QdxdezjMx> Qdxdezj {
            get {
                return this.qdxdezjField;
            }
            set {
                this.qdxdezjField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("QdxrcjhlMx", IsNullable=false)]
        public System.Collections.Generic.List<QdxrcjhlMx> Qdxrcjhl {
            get {
                return this.qdxrcjhlField;
            }
            set {
                this.qdxrcjhlField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("ZhdjZcMx", IsNullable=false)]
        public System.Collections.Generic.List<ZhdjZcMx> ZhdjZc {
            get {
                return this.zhdjZcField;
            }
            set {
                this.zhdjZcField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xh {
            get {
                return this.xhField;
            }
            set {
                this.xhField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xmbm {
            get {
                return this.xmbmField;
            }
            set {
                this.xmbmField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xmmc {
            get {
                return this.xmmcField;
            }
            set {
                this.xmmcField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Dw {
            get {
                return this.dwField;
            }
            set {
                this.dwField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Sl {
            get {
                return this.slField;
            }
            set {
                this.slField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Rgf {
            get {
                return this.rgfField;
            }
            set {
                this.rgfField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Clf {
            get {
                return this.clfField;
            }
            set {
                this.clfField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Jxf {
            get {
                return this.jxfField;
            }
            set {
                this.jxfField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Qtzjf {
            get {
                return this.qtzjfField;
            }
            set {
                this.qtzjfField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Jjf {
            get {
                return this.jjfField;
            }
            set {
                this.jjfField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Lr {
            get {
                return this.lrField;
            }
            set {
                this.lrField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Clbc {
            get {
                return this.clbcField;
            }
            set {
                this.clbcField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Wjjclf {
            get {
                return this.wjjclfField;
            }
            set {
                this.wjjclfField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Qtfy {
            get {
                return this.qtfyField;
            }
            set {
                this.qtfyField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Sj {
            get {
                return this.sjField;
            }
            set {
                this.sjField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal JzDj {
            get {
                return this.jzDjField;
            }
            set {
                this.jzDjField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Sbfdj {
            get {
                return this.sbfdjField;
            }
            set {
                this.sbfdjField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Azfdj {
            get {
                return this.azfdjField;
            }
            set {
                this.azfdjField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal JzHj {
            get {
                return this.jzHjField;
            }
            set {
                this.jzHjField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Sbfhj {
            get {
                return this.sbfhjField;
            }
            set {
                this.sbfhjField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Azfhj {
            get {
                return this.azfhjField;
            }
            set {
                this.azfhjField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Htjstk {
            get {
                return this.htjstkField;
            }
            set {
                this.htjstkField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public QdmxZylb Zylb {
            get {
                return this.zylbField;
            }
            set {
                this.zylbField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Bz {
            get {
                return this.bzField;
            }
            set {
                this.bzField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Sgff {
            get {
                return this.sgffField;
            }
            set {
                this.sgffField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Xps {
            get {
                return this.xpsField;
            }
            set {
                this.xpsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Zjfj {
            get {
                return this.zjfjField;
            }
            set {
                this.zjfjField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Yjbg {
            get {
                return this.yjbgField;
            }
            set {
                this.yjbgField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class QdxdezjMx {
        private System.Collections.Generic.List<QdxdercjhlMx> qdxdercjhlField;

        private System.Collections.Generic.List<ZhdjZcMx> zhdjZcField;

        private string debmField;

        private string mcField;

        private string dwField;

        private decimal slField;

        private decimal djField;

        private decimal hjField;

        [System.Xml.Serialization.XmlArrayItemAttribute("QdxdercjhlMx", IsNullable=false)]
        public System.Collections.Generic.List<QdxdercjhlMx> Qdxdercjhl {
            get {
                return this.qdxdercjhlField;
            }
            set {
                this.qdxdercjhlField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("ZhdjZcMx", IsNullable=false)]
        public System.Collections.Generic.List<ZhdjZcMx> ZhdjZc {
            get {
                return this.zhdjZcField;
            }
            set {
                this.zhdjZcField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Debm {
            get {
                return this.debmField;
            }
            set {
                this.debmField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Mc {
            get {
                return this.mcField;
            }
            set {
                this.mcField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Dw {
            get {
                return this.dwField;
            }
            set {
                this.dwField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Sl {
            get {
                return this.slField;
            }
            set {
                this.slField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Dj {
            get {
                return this.djField;
            }
            set {
                this.djField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Hj {
            get {
                return this.hjField;
            }
            set {
                this.hjField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ZhdjZcMx {
        private string bmField;

        private string mcField;

        private decimal jsjsField;

        private decimal flField;

        private decimal jeField;

        private ZhdjZcMxLB lbField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Bm {
            get {
                return this.bmField;
            }
            set {
                this.bmField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Mc {
            get {
                return this.mcField;
            }
            set {
                this.mcField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Jsjs {
            get {
                return this.jsjsField;
            }
            set {
                this.jsjsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Fl {
            get {
                return this.flField;
            }
            set {
                this.flField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Je {
            get {
                return this.jeField;
            }
            set {
                this.jeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ZhdjZcMxLB Lb {
            get {
                return this.lbField;
            }
            set {
                this.lbField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CsxmBt {
        private System.Collections.Generic.List<object> itemsField;

        private string xhField;

        private string xmMcField;

        private decimal jeField;

        private string bzField;

        private bool xpsField;

        private bool zjfjField;

        private bool yjbgField;

        [System.Xml.Serialization.XmlElementAttribute("CsxmBt", typeof(CsxmBt))]
        [System.Xml.Serialization.XmlElementAttribute("CsxmMx", typeof(CsxmMx))]
        public System.Collections.Generic.List<object> Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xh {
            get {
                return this.xhField;
            }
            set {
                this.xhField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string XmMc {
            get {
                return this.xmMcField;
            }
            set {
                this.xmMcField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Je {
            get {
                return this.jeField;
            }
            set {
                this.jeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Bz {
            get {
                return this.bzField;
            }
            set {
                this.bzField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Xps {
            get {
                return this.xpsField;
            }
            set {
                this.xpsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Zjfj {
            get {
                return this.zjfjField;
            }
            set {
                this.zjfjField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Yjbg {
            get {
                return this.yjbgField;
            }
            set {
                this.yjbgField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CsxmMx {
        private System.Collections.Generic.List<CsxdezjMx> csxdezjField;

        private System.Collections.Generic.List<CsxrcjhlMx> csxrcjhlField;

        private System.Collections.Generic.List<ZhdjZcMx> zhdjZcField;

        private string xhField;

        private string xmbmField;

        private string xmMcField;

        private string dwField;

        private decimal slField;

        private decimal zhdjField;

        private decimal zhhjField;

        private string htjstkField;

        private string bzField;

        private CsxmMxXmlb xmlbField;

        private string fylbField;

        private string sgffField;

        private bool xpsField;

        private bool zjfjField;

        private bool yjbgField;

        [System.Xml.Serialization.XmlArrayItemAttribute("CsxdezjMx", IsNullable=false)]
        public System.Collections.Generic.List<CsxdezjMx> Csxdezj {
            get {
                return this.csxdezjField;
            }
            set {
                this.csxdezjField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("CsxrcjhlMx", IsNullable=false)]
        public System.Collections.Generic.List<CsxrcjhlMx> Csxrcjhl {
            get {
                return this.csxrcjhlField;
            }
            set {
                this.csxrcjhlField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("ZhdjZcMx", IsNullable=false)]
        public System.Collections.Generic.List<ZhdjZcMx> ZhdjZc {
            get {
                return this.zhdjZcField;
            }
            set {
                this.zhdjZcField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xh {
            get {
                return this.xhField;
            }
            set {
                this.xhField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xmbm {
            get {
                return this.xmbmField;
            }
            set {
                this.xmbmField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string XmMc {
            get {
                return this.xmMcField;
            }
            set {
                this.xmMcField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Dw {
            get {
                return this.dwField;
            }
            set {
                this.dwField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Sl {
            get {
                return this.slField;
            }
            set {
                this.slField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Zhdj {
            get {
                return this.zhdjField;
            }
            set {
                this.zhdjField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Zhhj {
            get {
                return this.zhhjField;
            }
            set {
                this.zhhjField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Htjstk {
            get {
                return this.htjstkField;
            }
            set {
                this.htjstkField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Bz {
            get {
                return this.bzField;
            }
            set {
                this.bzField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public CsxmMxXmlb Xmlb {
            get {
                return this.xmlbField;
            }
            set {
                this.xmlbField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string Fylb {
            get {
                return this.fylbField;
            }
            set {
                this.fylbField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Sgff {
            get {
                return this.sgffField;
            }
            set {
                this.sgffField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Xps {
            get {
                return this.xpsField;
            }
            set {
                this.xpsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Zjfj {
            get {
                return this.zjfjField;
            }
            set {
                this.zjfjField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Yjbg {
            get {
                return this.yjbgField;
            }
            set {
                this.yjbgField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CsxdezjMx {
        private System.Collections.Generic.List<CsxdercjhlMx> csxdercjhlField;

        private System.Collections.Generic.List<ZhdjZcMx> zhdjZcField;

        private string debmField;

        private string mcField;

        private string dwField;

        private decimal slField;

        private decimal djField;

        private decimal hjField;

        [System.Xml.Serialization.XmlArrayItemAttribute("CsxdercjhlMx", IsNullable=false)]
        public System.Collections.Generic.List<CsxdercjhlMx> Csxdercjhl {
            get {
                return this.csxdercjhlField;
            }
            set {
                this.csxdercjhlField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("ZhdjZcMx", IsNullable=false)]
        public System.Collections.Generic.List<ZhdjZcMx> ZhdjZc {
            get {
                return this.zhdjZcField;
            }
            set {
                this.zhdjZcField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Debm {
            get {
                return this.debmField;
            }
            set {
                this.debmField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Mc {
            get {
                return this.mcField;
            }
            set {
                this.mcField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Dw {
            get {
                return this.dwField;
            }
            set {
                this.dwField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Sl {
            get {
                return this.slField;
            }
            set {
                this.slField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Dj {
            get {
                return this.djField;
            }
            set {
                this.djField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Hj {
            get {
                return this.hjField;
            }
            set {
                this.hjField = value;
            }
        }
    }
}

#pragma warning restore 1591
