/*
 * Defines the XML shape for a CustomBidLletter root element with no namespace. Its repeated Report
 * elements are read into a list that the constructor creates empty rather than null.
 */
using ServiceContract.drarolia.Documents;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.BidLletter.XmlHelp
{
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false, ElementName = "CustomBidLletter")]
    public class CustomBidLletterNode
    {
        [XmlElement("Report")] public List<BidLletterReport> BidLletterReports { get; set; }

        public CustomBidLletterNode()
        {
            BidLletterReports = new List<BidLletterReport>();
        }
    }
}
