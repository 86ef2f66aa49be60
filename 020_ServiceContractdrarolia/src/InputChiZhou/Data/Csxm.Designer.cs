namespace ServiceContract.drarolia.InputChiZhou.Data {
    using System.Xml.Serialization;

#pragma warning disable 1591

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class Csxm {
        
        private System.Collections.Generic.List<ZjCsMx> zjCsField;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("ZjCsMx", IsNullable=false)]
        public System.Collections.Generic.List<ZjCsMx> ZjCs {
            get {
                return this.zjCsField;
            }
            set {
                this.zjCsField = value;
            }
        }
    }

#pragma warning restore 1591
}
