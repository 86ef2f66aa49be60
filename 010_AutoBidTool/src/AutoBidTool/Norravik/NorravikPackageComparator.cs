using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace AutoBidTool.Norravik
{
    internal sealed class NorravikPackageSet
    {
        public string EditablePath, FormalPath, RescuePath;
    }

    internal sealed class NorravikPackageCheck
    {
        public string Scope, Name, Status, Detail;
    }

    internal sealed class NorravikPackageComparisonResult
    {
        public bool Consistent;
        public readonly IList<NorravikPackageCheck> Checks = new List<NorravikPackageCheck>();
    }

    /// <summary>
    /// Offline comparison of two package trios (.kbjtbwj editable ZIP, .tbwj formal file, .bjtbwj rescue file):
    /// each must be well formed (ZIP entries, footers, the rescue file opening with the key its footer carries), and the
    /// two must agree on structure and identity fields; authoritative also compares timestamps and the formal envelope.
    /// </summary>
    internal sealed class NorravikPackageComparator
    {
        private static readonly string[] FormalTags = { "JMMW", "bh", "Timestamp", "QZLX", "QYDM", "QYMC", "XH", "HASH", "CERTINFO" };
        private static readonly string[] RescueTags = { "gdmm", "bh", "Timestamp", "QZLX", "QYDM", "QYMC", "XH", "HASH" };

        public NorravikPackageComparisonResult Compare(NorravikPackageSet generated, NorravikPackageSet reference, bool authoritative)
        {
            var result = new NorravikPackageComparisonResult();
            if (generated == null || reference == null) throw new ArgumentNullException(generated == null ? "generated" : "reference");
            var left = Read(generated, "GENERATED", result);
            var right = ReferenceEquals(generated, reference) ? left : Read(reference, "REFERENCE", result);
            if (left != null && right != null)
            {
                Check(result, "EDITABLE", "entry_names", left.EditableEntries.SequenceEqual(right.EditableEntries, StringComparer.Ordinal), "");
                Check(result, "RESCUE", "payload_entry_names", left.RescueEntries.SequenceEqual(right.RescueEntries, StringComparer.Ordinal), "");
                foreach (string tag in new[] { "bh", "QZLX", "QYDM", "QYMC", "XH", "HASH" })
                {
                    Check(result, "FORMAL", "footer_" + tag, Same(left.Formal, right.Formal, tag), tag);
                    Check(result, "RESCUE", "footer_" + tag, Same(left.Rescue, right.Rescue, tag), tag);
                }
                if (authoritative)
                {
                    Check(result, "FORMAL", "footer_Timestamp", Same(left.Formal, right.Formal, "Timestamp"), "Timestamp");
                    Check(result, "FORMAL", "envelope_recipients", left.Recipients.SequenceEqual(right.Recipients, StringComparer.Ordinal), "JMMW");
                }
            }
            result.Consistent = result.Checks.All(item => item.Status == "PASS");
            return result;
        }

        private sealed class Trio
        {
            public IList<string> EditableEntries = new List<string>(), RescueEntries = new List<string>(), Recipients = new List<string>();
            public IDictionary<string, string> Formal = new Dictionary<string, string>(), Rescue = new Dictionary<string, string>();
        }

        private static Trio Read(NorravikPackageSet set, string side, NorravikPackageComparisonResult result)
        {
            var trio = new Trio();
            bool ok = true;
            ok &= Try(result, "EDITABLE", side + "/zip_readable", () =>
            {
                using (ZipArchive archive = ZipFile.OpenRead(set.EditablePath))
                    trio.EditableEntries = archive.Entries.Select(entry => entry.FullName.Replace('\\', '/')).OrderBy(name => name, StringComparer.Ordinal).ToList();
                if (!trio.EditableEntries.Contains("ztx_zb.db")) throw new InvalidDataException("ztx_zb.db missing");
            });
            ok &= Try(result, "FORMAL", side + "/footer", () =>
            {
                trio.Formal = Footer(File.ReadAllBytes(set.FormalPath), "JMMW", FormalTags);
                var recipients = new JavaScriptSerializer().DeserializeObject(trio.Formal["JMMW"]) as IDictionary<string, object>;
                if (recipients == null || recipients.Count == 0) throw new InvalidDataException("JMMW has no recipients");
                trio.Recipients = recipients.Keys.OrderBy(key => key, StringComparer.Ordinal).ToList();
                if (!(new JavaScriptSerializer().DeserializeObject(trio.Formal["CERTINFO"]) is IDictionary<string, object>)) throw new InvalidDataException("CERTINFO is not an object");
            });
            ok &= Try(result, "RESCUE", side + "/footer_and_payload", () =>
            {
                byte[] bytes = File.ReadAllBytes(set.RescuePath);
                trio.Rescue = Footer(bytes, "gdmm", RescueTags);
                byte[] key = Deobfuscate(trio.Rescue["gdmm"]);
                int bodyLength = FooterStart(bytes, "gdmm");
                using (var aes = new AesManaged { KeySize = 128, BlockSize = 128, Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7, Key = key })
                using (var plain = new MemoryStream(aes.CreateDecryptor().TransformFinalBlock(bytes, 0, bodyLength)))
                using (var archive = new ZipArchive(plain, ZipArchiveMode.Read))
                    trio.RescueEntries = archive.Entries.Select(entry => entry.FullName.Replace('\\', '/')).OrderBy(name => name, StringComparer.Ordinal).ToList();
            });
            if (ok)
                foreach (string tag in new[] { "bh", "Timestamp", "QYDM", "QYMC", "HASH" })
                    Check(result, "TRIO", side + "/formal_rescue_" + tag, string.Equals(trio.Formal[tag], trio.Rescue[tag], StringComparison.Ordinal), tag);
            return ok ? trio : null;
        }

        private static IDictionary<string, string> Footer(byte[] bytes, string firstTag, IEnumerable<string> tags)
        {
            int start = FooterStart(bytes, firstTag);
            string footer = Encoding.UTF8.GetString(bytes, start, bytes.Length - start);
            var values = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (string tag in tags)
            {
                Match match = Regex.Match(footer, "<" + tag + ">([\\s\\S]*?)</" + tag + ">");
                if (!match.Success) throw new InvalidDataException("footer lacks <" + tag + ">");
                values[tag] = System.Net.WebUtility.HtmlDecode(match.Groups[1].Value);
            }
            return values;
        }

        private static int FooterStart(byte[] bytes, string firstTag)
        {
            byte[] marker = Encoding.ASCII.GetBytes("\n<" + firstTag + ">");
            for (int index = bytes.Length - marker.Length; index >= 0; index--)
            {
                int offset = 0;
                while (offset < marker.Length && bytes[index + offset] == marker[offset]) offset++;
                if (offset == marker.Length) return index;
            }
            throw new InvalidDataException("footer <" + firstTag + "> not found");
        }

        /// <summary>Undoes NorravikPackageBuilder.Obfuscate: two letters per byte, low nibble first, XOR 23, GBK text.</summary>
        private static byte[] Deobfuscate(string value)
        {
            if (string.IsNullOrEmpty(value) || value.Length % 2 != 0) throw new InvalidDataException("gdmm is malformed");
            var raw = new byte[value.Length / 2];
            for (int index = 0; index < raw.Length; index++)
                raw[index] = (byte)(((value[index * 2] - 65) + (value[index * 2 + 1] - 65) * 16) ^ 23);
            return Encoding.UTF8.GetBytes(Encoding.GetEncoding(936).GetString(raw));
        }

        private static bool Try(NorravikPackageComparisonResult result, string scope, string name, Action action)
        {
            try { action(); Check(result, scope, name, true, ""); return true; }
            catch (Exception ex) { Check(result, scope, name, false, ex.Message); return false; }
        }

        private static void Check(NorravikPackageComparisonResult result, string scope, string name, bool passed, string detail)
        {
            result.Checks.Add(new NorravikPackageCheck { Scope = scope, Name = name, Status = passed ? "PASS" : "DIFFERENCE", Detail = passed ? "" : detail });
        }

        private static bool Same(IDictionary<string, string> left, IDictionary<string, string> right, string tag)
        {
            return string.Equals(left[tag], right[tag], StringComparison.Ordinal);
        }
    }
}
