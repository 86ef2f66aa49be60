// Stand-in for Aspose.Words Node.Clone(bool): the copy the Valtato renderer makes of a run it splits (text and font).
using System;

namespace Aspose.Words
{
    public abstract partial class Node
    {
        public Node Clone(bool isCloneChildren)
        {
            var run = this as Run;
            if (run == null) throw new NotSupportedException("Clone is supported for runs only: " + NodeType);
            var copy = new Run(Document, run.Text);
            foreach (var value in run.Font.Values) copy.Font.Values[value.Key] = value.Value;
            return copy;
        }
    }
}
