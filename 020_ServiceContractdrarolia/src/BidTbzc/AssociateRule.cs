/*
 * Defines an XML-serializable rule set: AssociateRule holds a RuleMethod attribute, which defaults
 * to "0", and a Rules element whose Record children each carry Key, Op, Value and DisplayName
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.BidTbzc
{

    [Serializable]
    [XmlRootAttribute("AssociateRule", Namespace = "",
       IsNullable = false)]
    public class AssociateRule
    {
        public AssociateRule()
        {
            // Creating the list here lets callers add records straight away, and a new instance
            // writes an empty Rules element.
            rules = new List<Record>();
        }

        private List<Record> _rules;

        [XmlAttribute("RuleMethod")]
        public string RuleMethod { get; set; } = "0";

        [XmlArray("Rules"), XmlArrayItem("Record")]
        public List<Record> rules 
        {
            get => _rules;
            set => _rules = value;
        }
    }

    [Serializable]
    [XmlRootAttribute("Record", Namespace = "",
         IsNullable = false)]
    public class Record
    {
        [XmlAttribute("Key")]
        public string Key { get; set; }
        [XmlAttribute("Op")]
        public string Op { get; set; }
        [XmlAttribute("Value")]
        public string Value { get; set; }
        [XmlAttribute("DisplayName")]
        public string  DisplayName { get; set; }
    }
}
