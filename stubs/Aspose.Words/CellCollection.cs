// Stand-in for Aspose.Words.Tables.CellCollection: the Cell children of a node.
using System;
using System.Collections.Generic;

namespace Aspose.Words.Tables
{
    public class CellCollection : Aspose.Words.NodeCollection
    {
        internal CellCollection(Func<IEnumerable<Aspose.Words.Node>> source) : base(source)
        {
        }

        public new Cell this[int index]
        {
            get { return (Cell)base[index]; }
        }
    }
}
