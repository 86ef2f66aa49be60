// Stand-in for Aspose.Words.Tables.RowCollection: the Row children of a node.
using System;
using System.Collections.Generic;

namespace Aspose.Words.Tables
{
    public class RowCollection : Aspose.Words.NodeCollection
    {
        internal RowCollection(Func<IEnumerable<Aspose.Words.Node>> source) : base(source)
        {
        }

        public new Row this[int index]
        {
            get { return (Row)base[index]; }
        }
    }
}
