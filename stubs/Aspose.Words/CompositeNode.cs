// Stand-in for Aspose.Words.CompositeNode: a node holding child nodes in document order.
using System.Collections.Generic;

namespace Aspose.Words
{
    public abstract partial class CompositeNode : Node
    {
        internal readonly List<Node> Children = new List<Node>();

        protected CompositeNode(Document document) : base(document)
        {
        }

        public NodeCollection ChildNodes
        {
            get { return new NodeCollection(() => Children); }
        }

        public Node AppendChild(Node node)
        {
            if (node.ParentNode != null)
                node.ParentNode.Children.Remove(node);
            node.ParentNode = this;
            Children.Add(node);
            return node;
        }

        public void RemoveAllChildren()
        {
            foreach (Node child in Children)
                child.ParentNode = null;
            Children.Clear();
        }

        public NodeCollection GetChildNodes(NodeType nodeType, bool isDeep)
        {
            return new NodeCollection(() => Find(this, nodeType, isDeep));
        }

        internal IEnumerable<T> ChildrenOf<T>() where T : Node
        {
            foreach (Node child in Children)
            {
                T typed = child as T;
                if (typed != null)
                    yield return typed;
            }
        }

        private static IEnumerable<Node> Find(CompositeNode parent, NodeType nodeType, bool isDeep)
        {
            foreach (Node child in parent.Children)
            {
                if (nodeType == NodeType.Any || child.NodeType == nodeType)
                    yield return child;
                CompositeNode composite = child as CompositeNode;
                if (isDeep && composite != null)
                {
                    foreach (Node inner in Find(composite, nodeType, true))
                        yield return inner;
                }
            }
        }
    }
}
