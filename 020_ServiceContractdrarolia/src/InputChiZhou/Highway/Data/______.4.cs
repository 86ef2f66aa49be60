namespace ServiceContract.drarolia.InputChiZhou.Highway.Data
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class 公路工程数据
    {

        [System.Xml.Serialization.XmlElementAttribute("公路标段工程")]
        public System.Collections.Generic.List<公路标段工程> 公路标段工程 { get; set; } = new System.Collections.Generic.List<公路标段工程>();

        [System.Xml.Serialization.XmlArrayItemAttribute("公路工程汇总明细", IsNullable = false)]
        public System.Collections.Generic.List<公路工程汇总明细> 公路工程汇总 { get; set; } = new System.Collections.Generic.List<公路工程汇总明细>();
    }
}
