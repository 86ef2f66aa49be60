// Stand-in for Aspose.Words.HeaderFooterCollection: the HeaderFooter children of a node.
using System;
using System.Collections.Generic;

namespace Aspose.Words
{
    public class HeaderFooterCollection : Aspose.Words.NodeCollection
    {
        internal HeaderFooterCollection(Func<IEnumerable<Aspose.Words.Node>> source) : base(source)
        {
        }

        public new HeaderFooter this[int index]
        {
            get { return (HeaderFooter)base[index]; }
        }
    }
}
