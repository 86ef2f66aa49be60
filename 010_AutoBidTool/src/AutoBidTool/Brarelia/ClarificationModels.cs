/*
 * Supports the check for whether a tender has clarification files. ClarificationProjectSource
 * validates the source filter. ClarificationProjectResolver picks the single project whose code
 * matches a transaction code across the rows of the requested sources. ClarificationHtmlClassifier
 * reads the returned HTML fragment and reports whether it lists downloadable records, matches the
 * exact empty layout, or is unrecognized. Resolver failures are raised as
 * ClarificationCheckException with a short code, the classifier throws InvalidOperationException,
 * and ClarificationCheckResult carries the outcome fields.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace AutoBidTool.Brarelia
{
    public static class ClarificationProjectSource
    {
        public const string All = "all";
        public const string MyTenders = "my_tenders";
        public const string Unopened = "unopened";

        /// <summary>
        /// Null, empty and whitespace input all map to "all". Other input is trimmed and
        /// lowercased, so " My_Tenders " becomes "my_tenders". Anything outside the three constants
        /// throws ArgumentException.
        /// </summary>
        public static string Normalize(string value)
        {
            var normalized = (value ?? All).Trim().ToLowerInvariant();
            if (normalized.Length == 0)
                normalized = All;
            if (normalized != All && normalized != MyTenders && normalized != Unopened)
                throw new ArgumentException("Unknown clarification project source: " + normalized, "value");
            return normalized;
        }
    }

    /// <summary>
    /// Plain result holder. Its strings start empty rather than null, and Timestamp is the local
    /// time at construction.
    /// </summary>
    public sealed class ClarificationCheckResult
    {
        public bool Ok;
        public bool HasClarificationFile;
        public string Message = "";
        public string Error = "";
        public string TransactionCode = "";
        public string ProjectId = "";
        public string ProjectSource = ClarificationProjectSource.All;
        public System.Collections.Generic.IList<string> MatchedProjectSources =
            new System.Collections.Generic.List<string>();
        public DateTime Timestamp = DateTime.Now;
    }

    /// <summary>
    /// Code carries a machine-readable category, such as PROJECT_NOT_FOUND or MULTIPLE_PROJECTS,
    /// next to the readable message.
    /// </summary>
    internal sealed class ClarificationCheckException : Exception
    {
        public ClarificationCheckException(string code, string message)
            : base(message) { Code = code; }

        public ClarificationCheckException(string code, string message, Exception innerException)
            : base(message, innerException) { Code = code; }

        public string Code { get; private set; }
    }

    /// <summary>
    /// One project id plus each requested source whose rows contained it, with no case-insensitive
    /// duplicates in Sources.
    /// </summary>
    internal sealed class ClarificationProjectMatch
    {
        public string ProjectId = "";
        public System.Collections.Generic.IList<string> Sources =
            new System.Collections.Generic.List<string>();
    }

    public static class ClarificationHtmlClassifier
    {
        private const string TargetHost = "xsxejy.brarelia.gov.cn";
        /// <summary>
        /// Compared ordinally, so a download URL path must match one of these exactly, including
        /// case.
        /// </summary>
        private static readonly HashSet<string> DownloadPaths = new HashSet<string>(StringComparer.Ordinal)
        {
            "/xe/attachment/download",
            "/xe/buyclarify/downloadTPBuyclarifyPakge"
        };

        /// <summary>
        /// Returns true when at least one complete record section is found, and false only for the
        /// exact empty skeleton. Any other structure throws, so a changed page layout is not read
        /// as having no records.
        /// </summary>
        public static bool HasRecords(string html)
        {
            if (string.IsNullOrWhiteSpace(html))
                throw new InvalidOperationException("Clarification query returned an empty response.");

            var parser = new StrictFragmentParser();
            parser.Parse(html);
            if (parser.PositiveSections > 0)
                return true;
            // The only accepted empty form is a panel-bodying div wrapping an information-body
            // staticForm div. That gives two opening div tags, one of each counted div, and no
            // visible text.
            if (parser.VisibleTextCount == 0 && parser.TotalTagCount == 2
                && parser.GetTagCount("div") == 2
                && parser.PanelBodyingDivs == 1
                && parser.InformationBodyDivs == 1)
                return false;
            throw new InvalidOperationException("Clarification response structure was not recognized.");
        }

        /// <summary>
        /// Uses regex tokenizing instead of a DOM. It splits the input into tags and text, keeps a
        /// stack of open elements and marks each element with the role it plays in the expected
        /// record structure. Counts bubble up in Finish when each element closes.
        /// </summary>
        private sealed class StrictFragmentParser
        {
            /// <summary>
            /// Matches comments, declarations such as a doctype, and any other tag. Text between
            /// matches is handled separately.
            /// </summary>
            private static readonly Regex TokenRegex = new Regex(
                @"<!--[\s\S]*?-->|<![^>]*>|<[^>]+>",
                RegexOptions.Compiled);
            private static readonly Regex TagNameRegex = new Regex(
                @"^<\s*/?\s*(?<name>[A-Za-z][A-Za-z0-9:-]*)",
                RegexOptions.Compiled);
            /// <summary>
            /// Captures name=value with double, single or no quotes. Bare attributes without = are
            /// not captured.
            /// </summary>
            private static readonly Regex AttributeRegex = new Regex(
                @"(?<name>[A-Za-z_:][A-Za-z0-9_:.-]*)\s*=\s*(?:(?<q>[\""'])(?<quoted>.*?)\k<q>|(?<plain>[^\s>]+))",
                RegexOptions.Compiled | RegexOptions.Singleline);
            /// <summary>
            /// These tags have no closing tag, so they are finished at once instead of being
            /// pushed.
            /// </summary>
            private static readonly HashSet<string> VoidTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "area", "base", "br", "col", "embed", "hr", "img", "input", "link",
                "meta", "param", "source", "track", "wbr"
            };
            /// <summary>
            /// Open elements, innermost last.
            /// </summary>
            private readonly List<Element> _stack = new List<Element>();
            /// <summary>
            /// Opening tags counted by lowercased name.
            /// </summary>
            private readonly Dictionary<string, int> _tagCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            public int PanelBodyingDivs;
            public int InformationBodyDivs;
            public int PositiveSections;
            public int VisibleTextCount;
            public int TotalTagCount;

            /// <summary>
            /// Unknown tags count as zero, and lookup ignores case.
            /// </summary>
            public int GetTagCount(string tag)
            {
                int count;
                return _tagCounts.TryGetValue(tag, out count) ? count : 0;
            }

            /// <summary>
            /// Text before each token is handled first, so it is judged against the elements open
            /// at that point. Elements still open at the end are finished innermost first, so
            /// unclosed markup still adds to the counts.
            /// </summary>
            public void Parse(string html)
            {
                int position = 0;
                foreach (Match match in TokenRegex.Matches(html ?? ""))
                {
                    HandleText(html.Substring(position, match.Index - position));
                    HandleToken(match.Value);
                    position = match.Index + match.Length;
                }
                HandleText(html.Substring(position));
                while (_stack.Count > 0)
                    Finish(Pop());
            }

            private void HandleToken(string token)
            {
                if (token.StartsWith("<!--", StringComparison.Ordinal) || token.StartsWith("<!", StringComparison.Ordinal))
                    return;
                var nameMatch = TagNameRegex.Match(token);
                if (!nameMatch.Success)
                    return;
                string tag = nameMatch.Groups["name"].Value.ToLowerInvariant();

                // A closing tag pops up to and including the nearest open element with the same
                // name, finishing unclosed children on the way. For example, </table> with tr and
                // td still open finishes td, then tr, then table. A closing tag with no open match
                // is ignored.
                if (token.StartsWith("</", StringComparison.Ordinal))
                {
                    int start = -1;
                    for (int index = _stack.Count - 1; index >= 0; index--)
                        if (_stack[index].Tag == tag)
                        {
                            start = index;
                            break;
                        }
                    if (start < 0)
                        return;
                    while (_stack.Count > start)
                        Finish(Pop());
                    return;
                }

                // Only opening and self-closing tags reach this point, because closing tags
                // returned above.
                TotalTagCount++;
                int current;
                _tagCounts.TryGetValue(tag, out current);
                _tagCounts[tag] = current + 1;
                var attributes = ParseAttributes(token);
                var classes = ParseClasses(Get(attributes, "class"));
                var parent = _stack.Count == 0 ? null : _stack[_stack.Count - 1];
                var element = new Element { Tag = tag };

                // Roles chain from parent to child: panel-bodying div, then information-body div,
                // then myTable table, then tbody#resultList, then tr, then td. Each check requires
                // the immediate parent's role. Div class tests demand the exact class set, while
                // table, a and em only need the class to be present.
                if (tag == "div")
                {
                    if (ClassesEqual(classes, "panel-bodying"))
                    {
                        PanelBodyingDivs++;
                        element.PanelBodying = true;
                    }
                    if (ClassesEqual(classes, "information-body", "staticForm")
                        && parent != null && parent.PanelBodying)
                    {
                        InformationBodyDivs++;
                        element.InformationBody = true;
                    }
                    // A panel-text div counts only as a direct child of an information body, and
                    // the count is stored on that parent.
                    if (ClassesEqual(classes, "panel-text") && parent != null && parent.InformationBody)
                        parent.PanelTexts++;
                }
                else if (tag == "table" && classes.Contains("myTable")
                         && parent != null && parent.InformationBody)
                {
                    element.VerifiedTable = true;
                    element.OwnerInformationBody = parent;
                }
                else if (tag == "tbody" && string.Equals(Get(attributes, "id"), "resultList", StringComparison.Ordinal)
                         && parent != null && parent.VerifiedTable)
                {
                    element.ResultTbody = true;
                    element.OwnerInformationBody = parent.OwnerInformationBody;
                }
                else if (tag == "tr" && parent != null && parent.ResultTbody)
                {
                    element.RecordRow = true;
                    element.OwnerInformationBody = parent.OwnerInformationBody;
                }
                else if (tag == "td" && parent != null && parent.RecordRow)
                {
                    // Cells are numbered from 1 in the order they appear within the row, so
                    // CellIndex 3 is the third direct td.
                    parent.DirectCells++;
                    element.RecordCell = true;
                    element.CellIndex = parent.DirectCells;
                    element.OwnerRow = parent;
                }
                else if (tag == "a")
                {
                    // Unlike the other roles, the anchor may sit at any depth. It only needs the
                    // nearest enclosing record row and cell, and that cell must belong to that
                    // row.
                    var row = Nearest(item => item.RecordRow);
                    var cell = Nearest(item => item.RecordCell);
                    Uri uri;
                    // The link must be in the third cell and carry the btn class. Its href must be
                    // an absolute http or https URL on the fixed host, with one of the two
                    // download paths. A relative href fails TryCreate with UriKind.Absolute.
                    if (row != null && cell != null && ReferenceEquals(cell.OwnerRow, row)
                        && cell.CellIndex == 3 && classes.Contains("btn")
                        && Uri.TryCreate(Get(attributes, "href"), UriKind.Absolute, out uri)
                        && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                        && string.Equals(uri.Host, TargetHost, StringComparison.OrdinalIgnoreCase)
                        && DownloadPaths.Contains(uri.AbsolutePath))
                    {
                        element.DownloadAnchor = true;
                        element.OwnerRow = row;
                    }
                }
                else if (tag == "em" && classes.Contains("icon-download-alt")
                         && parent != null && parent.DownloadAnchor)
                {
                    parent.HasDownloadIcon = true;
                }

                // Self-closing syntax or a void tag finishes the element at once, so it never
                // becomes a parent.
                if (token.TrimEnd().EndsWith("/>", StringComparison.Ordinal) || VoidTags.Contains(tag))
                    Finish(element);
                else
                    _stack.Add(element);
            }

            /// <summary>
            /// Counts a text run only if it still has non-whitespace after entities are decoded; a
            /// lone &amp;nbsp; decodes to a whitespace character and is skipped. Text inside any
            /// open script or style element is ignored.
            /// </summary>
            private void HandleText(string text)
            {
                if (string.IsNullOrWhiteSpace(System.Net.WebUtility.HtmlDecode(text ?? "")))
                    return;
                foreach (var item in _stack)
                    if (item.Tag == "script" || item.Tag == "style")
                        return;
                VisibleTextCount++;
            }

            /// <summary>
            /// Runs as each element closes, children before parents. An anchor with its icon adds a
            /// valid link to its row. A row with exactly three direct cells and at least one valid
            /// link adds a valid row to its information body. An information body with a panel-text
            /// child and a valid row adds a positive section.
            /// </summary>
            private void Finish(Element element)
            {
                if (element.DownloadAnchor && element.HasDownloadIcon && element.OwnerRow != null)
                    element.OwnerRow.ValidDownloadLinks++;
                if (element.RecordRow && element.DirectCells == 3
                    && element.ValidDownloadLinks > 0 && element.OwnerInformationBody != null)
                    element.OwnerInformationBody.ValidRecordRows++;
                if (element.InformationBody && element.PanelTexts > 0 && element.ValidRecordRows > 0)
                    PositiveSections++;
            }

            private Element Pop()
            {
                int index = _stack.Count - 1;
                var value = _stack[index];
                _stack.RemoveAt(index);
                return value;
            }

            /// <summary>
            /// Searches from the innermost open element outward.
            /// </summary>
            private Element Nearest(Predicate<Element> predicate)
            {
                for (int index = _stack.Count - 1; index >= 0; index--)
                    if (predicate(_stack[index]))
                        return _stack[index];
                return null;
            }

            /// <summary>
            /// A later duplicate attribute name overwrites an earlier one, and values are
            /// entity-decoded.
            /// </summary>
            private static IDictionary<string, string> ParseAttributes(string token)
            {
                var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (Match match in AttributeRegex.Matches(token))
                {
                    string raw = match.Groups["quoted"].Success
                        ? match.Groups["quoted"].Value
                        : match.Groups["plain"].Value;
                    result[match.Groups["name"].Value] = WebUtility.HtmlDecode(raw);
                }
                return result;
            }

            /// <summary>
            /// An empty separator array splits on whitespace, and class names compare
            /// case-sensitively.
            /// </summary>
            private static HashSet<string> ParseClasses(string value)
            {
                return new HashSet<string>(
                    (value ?? "").Split(new char[0],
                        StringSplitOptions.RemoveEmptyEntries),
                    StringComparer.Ordinal);
            }

            private static bool ClassesEqual(HashSet<string> actual, params string[] expected)
            {
                return actual.SetEquals(expected);
            }

            /// <summary>
            /// Missing attributes read as an empty string, so callers need no null checks.
            /// </summary>
            private static string Get(IDictionary<string, string> values, string key)
            {
                string value;
                return values.TryGetValue(key, out value) ? value : "";
            }

            /// <summary>
            /// Holds per-element role flags and counters. The Owner references let deeper elements
            /// report to the information body or row above them.
            /// </summary>
            private sealed class Element
            {
                public string Tag;
                public bool PanelBodying;
                public bool InformationBody;
                public bool VerifiedTable;
                public bool ResultTbody;
                public bool RecordRow;
                public bool RecordCell;
                public bool DownloadAnchor;
                public bool HasDownloadIcon;
                public int PanelTexts;
                public int ValidRecordRows;
                public int DirectCells;
                public int ValidDownloadLinks;
                public int CellIndex;
                public Element OwnerInformationBody;
                public Element OwnerRow;
            }
        }
    }

    internal static class ClarificationProjectResolver
    {
        /// <summary>
        /// Scans each requested source's rows in order, matching the row's trimmed projectCode to
        /// the transaction code ignoring case. Matches are grouped by projectId, so a project
        /// listed in several sources yields one match carrying several sources.
        /// </summary>
        public static ClarificationProjectMatch Resolve(
            string transactionCode,
            IList<string> requestedSources,
            IDictionary<string, IList<IDictionary<string, object>>> rowsBySource)
        {
            var matches = new Dictionary<string, ClarificationProjectMatch>(StringComparer.OrdinalIgnoreCase);
            foreach (var source in requestedSources)
            {
                IList<IDictionary<string, object>> rows;
                // A source with no entry or a null row list is skipped rather than treated as an
                // error.
                if (rowsBySource == null || !rowsBySource.TryGetValue(source, out rows) || rows == null)
                    continue;
                foreach (var row in rows)
                {
                    if (row == null)
                        continue;
                    if (!string.Equals(GetString(row, "projectCode").Trim(), transactionCode, StringComparison.OrdinalIgnoreCase))
                        continue;
                    var id = GetString(row, "projectId").Trim();
                    // A matching row without a projectId throws at once, even if other rows would
                    // match.
                    if (id.Length == 0)
                        throw new ClarificationCheckException(
                            "INVALID_RESPONSE",
                            "Project matched " + transactionCode + " but did not contain projectId.");
                    ClarificationProjectMatch match;
                    if (!matches.TryGetValue(id, out match))
                    {
                        match = new ClarificationProjectMatch { ProjectId = id };
                        matches[id] = match;
                    }
                    if (!ContainsIgnoreCase(match.Sources, source))
                        match.Sources.Add(source);
                }
            }

            // No distinct ids gives PROJECT_NOT_FOUND. More than one gives MULTIPLE_PROJECTS, so
            // the same code under ids 10 and 11 is refused rather than guessed.
            if (matches.Count == 0)
                throw new ClarificationCheckException(
                    "PROJECT_NOT_FOUND",
                    "No exact project matched transaction code: " + transactionCode
                    + " in sources: " + string.Join(", ", ToArray(requestedSources)));
            if (matches.Count != 1)
                throw new ClarificationCheckException(
                    "MULTIPLE_PROJECTS",
                    "Multiple projects matched transaction code: " + transactionCode + ".");

            // Exactly one entry remains at this point, so the loop returns it on its first pass.
            foreach (var first in matches.Values)
                return first;
            throw new ClarificationCheckException("UNKNOWN", "Project resolution failed.");
        }

        /// <summary>
        /// Keys are found by a linear case-insensitive scan, so projectCode and PROJECTCODE both
        /// match and the first matching key wins. Non-null values are passed through
        /// Convert.ToString.
        /// </summary>
        private static string GetString(IDictionary<string, object> values, string key)
        {
            if (values == null)
                return "";
            foreach (var item in values)
                if (string.Equals(item.Key, key, StringComparison.OrdinalIgnoreCase))
                    return item.Value == null ? "" : Convert.ToString(item.Value);
            return "";
        }

        private static bool ContainsIgnoreCase(IList<string> values, string value)
        {
            foreach (var item in values)
                if (string.Equals(item, value, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        /// <summary>
        /// A null list yields an empty array, so the error message can still be built.
        /// </summary>
        private static string[] ToArray(IList<string> values)
        {
            var result = new string[values == null ? 0 : values.Count];
            if (values != null)
                for (int index = 0; index < values.Count; index++)
                    result[index] = values[index];
            return result;
        }
    }
}
