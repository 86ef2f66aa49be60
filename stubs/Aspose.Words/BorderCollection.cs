// Stand-in for Aspose.Words.BorderCollection: the borders of a table, row or cell by side.
using System.Collections.Generic;

namespace Aspose.Words
{
    public class BorderCollection
    {
        internal readonly SortedDictionary<BorderType, Border> Items = new SortedDictionary<BorderType, Border>();

        internal BorderCollection()
        {
        }

        public Border this[BorderType borderType]
        {
            get
            {
                Border border;
                if (!Items.TryGetValue(borderType, out border))
                {
                    border = new Border();
                    Items[borderType] = border;
                }
                return border;
            }
        }
    }
}
