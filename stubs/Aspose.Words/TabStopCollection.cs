// Stand-in for Aspose.Words.TabStopCollection: the tab stops of a paragraph format, ordered by position.
using System.Collections.Generic;

namespace Aspose.Words
{
    public class TabStopCollection
    {
        private readonly List<TabStop> _items = new List<TabStop>();

        internal TabStopCollection()
        {
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public TabStop this[int index]
        {
            get { return _items[index]; }
        }

        public void Clear()
        {
            _items.Clear();
        }

        public void Add(double position, TabAlignment alignment, TabLeader leader)
        {
            _items.RemoveAll(tab => tab.Position == position);
            _items.Add(new TabStop(position, alignment, leader));
            _items.Sort((a, b) => a.Position.CompareTo(b.Position));
        }
    }
}
