// Stand-in for Aspose.Words.Properties.BuiltInDocumentProperties: docProps/core.xml and docProps/app.xml values.
using System;

namespace Aspose.Words.Properties
{
    public class BuiltInDocumentProperties
    {
        internal BuiltInDocumentProperties()
        {
        }

        public string Author { get; set; }
        public string LastSavedBy { get; set; }
        public string Company { get; set; }
        public string Manager { get; set; }
        public string Title { get; set; }
        public string Subject { get; set; }
        public string Comments { get; set; }
        public string Keywords { get; set; }
        public string Category { get; set; }
        public string ContentStatus { get; set; }
        public string ContentType { get; set; }
        public string Template { get; set; }
        public string HyperlinkBase { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime LastSavedTime { get; set; }
        public DateTime LastPrinted { get; set; }
        public int RevisionNumber { get; set; }
        public int TotalEditingTime { get; set; }
        public int Version { get; set; }
    }
}
