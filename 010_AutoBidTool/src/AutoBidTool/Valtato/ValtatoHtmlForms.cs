using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace AutoBidTool.Valtato
{
    /// <summary>The few HTML forms the Valtato flows post back: the OAuth certificate login form, meta refreshes, the response form.</summary>
    internal static class ValtatoHtmlForms
    {
        private static readonly Regex FormPattern = new Regex(@"<form\b(?<attrs>[^>]*)>(?<body>.*?)</form>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex InputPattern = new Regex(@"<input\b(?<attrs>[^>]*)/?>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex SelectPattern = new Regex(@"<select\b(?<attrs>[^>]*)>(?<body>.*?)</select>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex OptionPattern = new Regex(@"<option\b(?<attrs>[^>]*)>(?<text>.*?)(?=</option>|<option\b|$)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex TextAreaPattern = new Regex(@"<textarea\b(?<attrs>[^>]*)>(?<text>.*?)</textarea>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex AttributePattern = new Regex(@"(?<name>[\w:-]+)\s*(?:=\s*(?:""(?<value>[^""]*)""|'(?<value>[^']*)'|(?<value>[^\s>]+)))?", RegexOptions.Singleline);
        private static readonly Regex MetaPattern = new Regex(@"<meta\b(?<attrs>[^>]*)>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>The certificate login form: its action (Key) and its fields (Value). The form carrying signData/signCert wins, else the first form.</summary>
        internal static KeyValuePair<string, IDictionary<string, string>> ParseCertificateForm(string html)
        {
            var forms = FormPattern.Matches(html ?? "").Cast<Match>().ToList();
            if (forms.Count == 0) throw ValtatoPlatformSession.LoginError("OAuth login page has no certificate form.");
            Match form = forms.FirstOrDefault(item => Regex.IsMatch(item.Groups["body"].Value, @"name\s*=\s*[""']?(signData|signCert)\b", RegexOptions.IgnoreCase)) ?? forms[0];
            var fields = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var field in Fields(form.Groups["body"].Value))
                if (!fields.ContainsKey(field.Key)) fields[field.Key] = field.Value;
            string action = Attributes(form.Groups["attrs"].Value).TryGetValue("action", out var value) ? value : "";
            return new KeyValuePair<string, IDictionary<string, string>>(action.Length == 0 ? "login.jsp" : action, fields);
        }

        /// <summary>The absolute target of a &lt;meta http-equiv="refresh" content="0;url=..."&gt;, or "".</summary>
        internal static string MetaRefresh(string html, Uri baseUri)
        {
            foreach (Match meta in MetaPattern.Matches(html ?? ""))
            {
                var attributes = Attributes(meta.Groups["attrs"].Value);
                if (!attributes.TryGetValue("http-equiv", out var equiv) || !string.Equals(equiv, "refresh", StringComparison.OrdinalIgnoreCase)) continue;
                if (!attributes.TryGetValue("content", out var content)) continue;
                var url = Regex.Match(content, @"url\s*=\s*['""]?(?<url>[^'""]+)", RegexOptions.IgnoreCase);
                if (!url.Success) continue;
                return new Uri(baseUri, url.Groups["url"].Value.Trim()).AbsoluteUri;
            }
            return "";
        }

        /// <summary>The response form's values as a browser would post them (repeated names kept in order).</summary>
        internal static IDictionary<string, IList<string>> ParseResponseForm(string html)
        {
            var forms = FormPattern.Matches(html ?? "").Cast<Match>().ToList();
            if (forms.Count == 0) throw new ValtatoException("platform", "BJ_UNKNOWN", "Response form page has no form.");
            Match form = forms.OrderByDescending(item => InputPattern.Matches(item.Groups["body"].Value).Count).First();
            var values = new Dictionary<string, IList<string>>(StringComparer.Ordinal);
            foreach (var field in Fields(form.Groups["body"].Value))
            {
                if (!values.TryGetValue(field.Key, out var list)) { list = new List<string>(); values[field.Key] = list; }
                list.Add(field.Value);
            }
            return values;
        }

        private static IEnumerable<KeyValuePair<string, string>> Fields(string body)
        {
            var fields = new List<Tuple<int, string, string>>();
            foreach (Match input in InputPattern.Matches(body))
            {
                var attributes = Attributes(input.Groups["attrs"].Value);
                if (!attributes.TryGetValue("name", out var name) || name.Length == 0 || attributes.ContainsKey("disabled")) continue;
                attributes.TryGetValue("type", out var type);
                type = (type ?? "text").ToLowerInvariant();
                if (type == "submit" || type == "button" || type == "image" || type == "reset" || type == "file") continue;
                if ((type == "checkbox" || type == "radio") && !attributes.ContainsKey("checked")) continue;
                attributes.TryGetValue("value", out var value);
                fields.Add(Tuple.Create(input.Index, name, WebUtility.HtmlDecode(value ?? (type == "checkbox" || type == "radio" ? "on" : ""))));
            }
            foreach (Match select in SelectPattern.Matches(body))
            {
                var attributes = Attributes(select.Groups["attrs"].Value);
                if (!attributes.TryGetValue("name", out var name) || name.Length == 0 || attributes.ContainsKey("disabled")) continue;
                var options = OptionPattern.Matches(select.Groups["body"].Value).Cast<Match>().ToList();
                var selected = options.Where(option => Attributes(option.Groups["attrs"].Value).ContainsKey("selected")).ToList();
                if (selected.Count == 0 && options.Count > 0 && !attributes.ContainsKey("multiple")) selected.Add(options[0]);
                foreach (var option in selected)
                {
                    var optionAttributes = Attributes(option.Groups["attrs"].Value);
                    string value = optionAttributes.TryGetValue("value", out var explicitValue) ? explicitValue : option.Groups["text"].Value.Trim();
                    fields.Add(Tuple.Create(select.Index, name, WebUtility.HtmlDecode(value)));
                }
            }
            foreach (Match area in TextAreaPattern.Matches(body))
            {
                var attributes = Attributes(area.Groups["attrs"].Value);
                if (!attributes.TryGetValue("name", out var name) || name.Length == 0) continue;
                fields.Add(Tuple.Create(area.Index, name, WebUtility.HtmlDecode(area.Groups["text"].Value)));
            }
            return fields.OrderBy(item => item.Item1).Select(item => new KeyValuePair<string, string>(item.Item2, item.Item3));
        }

        private static IDictionary<string, string> Attributes(string text)
        {
            var attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match attribute in AttributePattern.Matches(text ?? ""))
            {
                string name = attribute.Groups["name"].Value;
                if (name.Length == 0 || attributes.ContainsKey(name)) continue;
                attributes[name] = attribute.Groups["value"].Success ? WebUtility.HtmlDecode(attribute.Groups["value"].Value) : "";
            }
            return attributes;
        }
    }
}
