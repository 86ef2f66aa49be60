// Stand-in for Aspose.Words.SectionCollection: the Section children of a node.
using System;
using System.Collections.Generic;

namespace Aspose.Words
{
    public class SectionCollection : Aspose.Words.NodeCollection
    {
        internal SectionCollection(Func<IEnumerable<Aspose.Words.Node>> source) : base(source)
        {
        }

        public new Section this[int index]
        {
            get { return (Section)base[index]; }
        }
    }
}
