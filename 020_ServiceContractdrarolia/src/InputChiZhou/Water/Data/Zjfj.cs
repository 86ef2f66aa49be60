using System.Collections.Generic;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.InputChiZhou.Water.Data
{
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Zjfj
    {

        private List<ZjfjMx> zjfjMxField;

        private string xhField;

        private string xmMcField;

        private decimal jeField;

        [System.Xml.Serialization.XmlElementAttribute("ZjfjMx")]
        public List<ZjfjMx> ZjfjMx
        {
            get
            {
                return this.zjfjMxField;
            }
            set
            {
                this.zjfjMxField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Xh
        {
            get
            {
                return this.xhField;
            }
            set
            {
                this.xhField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string XmMc
        {
            get
            {
                return this.xmMcField;
            }
            set
            {
                this.xmMcField = value;
            }
        }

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
