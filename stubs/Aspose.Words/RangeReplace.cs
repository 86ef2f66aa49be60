// Stand-in for Aspose.Words.Range.Replace: replaces plain text in every paragraph of the node, also where the text
// runs across several runs (the first run of a match takes the replacement, the rest lose their matched characters).
using System;
using System.Collections.Generic;
using System.Linq;
using Aspose.Words.Replacing;

namespace Aspose.Words
{
    public partial class Range
    {
        public int Replace(string pattern, string replacement, FindReplaceOptions options)
        {
            if (string.IsNullOrEmpty(pattern)) return 0;
            StringComparison comparison = options == null || options.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var paragraphs = new List<Paragraph>();
            if (_node is Paragraph) paragraphs.Add((Paragraph)_node);
            else if (_node is CompositeNode) paragraphs.AddRange(((CompositeNode)_node).GetChildNodes(NodeType.Paragraph, true).Cast<Paragraph>());
            int count = 0;
            foreach (Paragraph paragraph in paragraphs)
            {
                int searchFrom = 0;
                while (true)
                {
                    List<Run> runs = paragraph.GetChildNodes(NodeType.Run, true).Cast<Run>().ToList();
                    string text = string.Concat(runs.Select(run => run.Text ?? ""));
                    int start = searchFrom > text.Length ? -1 : text.IndexOf(pattern, searchFrom, comparison);
                    if (start < 0) break;
                    int end = start + pattern.Length, offset = 0;
                    bool placed = false;
                    foreach (Run run in runs)
                    {
                        string value = run.Text ?? "";
                        int from = Math.Max(start, offset), to = Math.Min(end, offset + value.Length);
                        if (from < to)
                        {
                            string head = value.Substring(0, from - offset), tail = value.Substring(to - offset);
                            run.Text = head + (placed ? "" : replacement ?? "") + tail;
                            placed = true;
                        }
                        offset += value.Length;
                    }
                    count++;
                    searchFrom = start + (replacement ?? "").Length;
                }
            }
            return count;
        }
    }
}
