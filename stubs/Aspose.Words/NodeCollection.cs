// Stand-in for Aspose.Words.NodeCollection: a live view over child nodes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Aspose.Words
{
    public class NodeCollection : IEnumerable<Node>
    {
        private readonly Func<IEnumerable<Node>> _source;

        internal NodeCollection(Func<IEnumerable<Node>> source)
        {
            _source = source;
        }

        public int Count
        {
            get { return _source().Count(); }
        }

        public Node this[int index]
        {
            get { return _source().ElementAt(index); }
        }

        public IEnumerator<Node> GetEnumerator()
        {
            return _source().ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
