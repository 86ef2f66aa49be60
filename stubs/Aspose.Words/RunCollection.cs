// Stand-in for Aspose.Words.RunCollection: the Run children of a node.
using System;
using System.Collections.Generic;

namespace Aspose.Words
{
    public class RunCollection : Aspose.Words.NodeCollection
    {
        internal RunCollection(Func<IEnumerable<Aspose.Words.Node>> source) : base(source)
        {
        }

        public new Run this[int index]
        {
            get { return (Run)base[index]; }
        }
    }
}
