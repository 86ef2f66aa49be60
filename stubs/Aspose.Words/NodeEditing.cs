// Stand-in part of Aspose.Words: the editing members of the node tree (remove, insert, text, ancestors) the
// Norravik template renderer calls. An edit marks a read document as edited, so it is saved from the model.
using System.Text;

namespace Aspose.Words
{
    public abstract partial class Node
    {
        /// <summary>The node's text as Aspose gives it: a paragraph ends with \r, a cell and a row with \a.</summary>
        public virtual string GetText()
        {
            Run run = this as Run;
            if (run != null) return run.Text ?? string.Empty;
            CompositeNode composite = this as CompositeNode;
            if (composite == null) return string.Empty;
            StringBuilder text = new StringBuilder();
            foreach (Node child in composite.Children) text.Append(child.GetText());
            if (NodeType == NodeType.Paragraph) text.Append('\r');
            else if (NodeType == NodeType.Cell || NodeType == NodeType.Row) text.Append('\a');
            return text.ToString();
        }

        public void Remove()
        {
            if (ParentNode == null) return;
            ParentNode.Children.Remove(this);
            ParentNode = null;
            MarkEdited();
        }

        public CompositeNode GetAncestor(NodeType ancestorType)
        {
            for (CompositeNode parent = ParentNode; parent != null; parent = parent.ParentNode)
                if (parent.NodeType == ancestorType) return parent;
            return null;
        }

        public Node NextSibling
        {
            get
            {
                if (ParentNode == null) return null;
                int index = ParentNode.Children.IndexOf(this);
                return index >= 0 && index + 1 < ParentNode.Children.Count ? ParentNode.Children[index + 1] : null;
            }
        }

        internal void MarkEdited()
        {
            if (Document != null) Document.Modified = true;
        }
    }

    public abstract partial class CompositeNode
    {
        public Node InsertAfter(Node newChild, Node refChild)
        {
            return Insert(newChild, refChild == null ? 0 : Children.IndexOf(refChild) + 1);
        }

        public Node InsertBefore(Node newChild, Node refChild)
        {
            return Insert(newChild, refChild == null ? Children.Count : Children.IndexOf(refChild));
        }

        public Node FirstChild
        {
            get { return Children.Count == 0 ? null : Children[0]; }
        }

        private Node Insert(Node newChild, int index)
        {
            if (newChild.ParentNode != null)
            {
                int old = newChild.ParentNode.Children.IndexOf(newChild);
                if (newChild.ParentNode == this && old < index) index--;
                newChild.ParentNode.Children.Remove(newChild);
            }
            newChild.ParentNode = this;
            Children.Insert(index < 0 ? Children.Count : index, newChild);
            MarkEdited();
            return newChild;
        }
    }

    public partial class Document
    {
        /// <summary>Set when the read document was edited; such a document is saved from its model.</summary>
        internal bool Modified;

        public Range Range
        {
            get { return new Range(this); }
        }
    }

    public partial class Body
    {
        public ParagraphCollection Paragraphs
        {
            get { return new ParagraphCollection(() => ChildrenOf<Paragraph>()); }
        }
    }

    /// <summary>Stand-in for Aspose.Words.Range: the text of a node.</summary>
    public partial class Range
    {
        private readonly Node _node;

        internal Range(Node node)
        {
            _node = node;
        }

        public string Text
        {
            get { return _node.GetText(); }
        }
    }
}
