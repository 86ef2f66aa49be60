// Stand-in for Aspose.Words.Properties.CustomDocumentProperties: docProps/custom.xml name/value pairs.
using System.Collections.Generic;

namespace Aspose.Words.Properties
{
    public class CustomDocumentProperties
    {
        internal readonly Dictionary<string, string> Items = new Dictionary<string, string>();

        internal CustomDocumentProperties()
        {
        }

        public int Count
        {
            get { return Items.Count; }
        }

        public void Clear()
        {
            Items.Clear();
        }
    }
}
