// Stand-in for Aspose.Words.ParagraphCollection: the Paragraph children of a node.
using System;
using System.Collections.Generic;

namespace Aspose.Words
{
    public class ParagraphCollection : Aspose.Words.NodeCollection
    {
        internal ParagraphCollection(Func<IEnumerable<Aspose.Words.Node>> source) : base(source)
        {
        }

        public new Paragraph this[int index]
        {
            get { return (Paragraph)base[index]; }
        }
    }
}
