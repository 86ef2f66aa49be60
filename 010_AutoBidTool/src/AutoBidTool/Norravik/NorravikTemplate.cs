/*
 * Guards ZIP handling by checking each archive's entry count, declared sizes, compression ratio,
 * paths, duplicates and symbolic links before anything is read or extracted. FindUniqueByBaseName
 * and ExtractTo call Validate first, and ReadXml reaches it through FindUniqueByBaseName.
 * ReadEntry and ExtractTo copy through CopyLimited, which counts the bytes actually decompressed
 * rather than trusting the size in the entry header. Every rejection is a NorravikBidException
 * with code "YH_ARCHIVE_UNSAFE". The remaining classes are plain holders for a template render's
 * output: the DOCX path, PDF assets and anchors, and placeholder and image-name lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace AutoBidTool.Norravik
{
    internal static class NorravikSafeZip
    {
        internal const int MaximumEntries = 4096;
        /// <summary>
        /// 128 MiB per entry; 16 gives 768 MiB for the summed declared sizes; 17 gives 16 MiB,
        /// which is the XML read cap and also the size above which the ratio check applies.
        /// </summary>
        internal const long MaximumEntryBytes = 128L * 1024 * 1024;
        internal const long MaximumArchiveBytes = 768L * 1024 * 1024;
        internal const long MaximumXmlBytes = 16L * 1024 * 1024;

        /// <summary>
        /// Works only from the sizes declared in entry headers, so it cannot prove the real
        /// decompressed size; CopyLimited enforces that while reading.
        /// </summary>
        public static void Validate(ZipArchive archive, string label)
        {
            if (archive == null) throw new ArgumentNullException("archive");
            if (archive.Entries.Count > MaximumEntries)
                throw Invalid(label, "ZIP entry count exceeds " + MaximumEntries + ".");
            // Paths are compared after normalization and case-insensitively, so "Word\\a.xml" and
            // "word/A.xml" count as duplicates.
            HashSet<string> paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            long expanded = 0;
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                // An entry made only of slashes would fail Normalize as a rooted path, so a
                // zero-length one is skipped here, though it is still checked for a link flag.
                if (IsRootDirectoryPlaceholder(entry))
                {
                    if (IsSymbolicLink(entry))
                        throw Invalid(label, "ZIP symbolic links are not allowed: " + entry.FullName);
                    continue;
                }
                string normalized = Normalize(entry.FullName, label);
                if (!paths.Add(normalized))
                    throw Invalid(label, "ZIP contains duplicate path: " + normalized);
                if (IsSymbolicLink(entry))
                    throw Invalid(label, "ZIP symbolic links are not allowed: " + normalized);
                if (entry.Length < 0 || entry.Length > MaximumEntryBytes)
                    throw Invalid(label, "ZIP entry is too large: " + normalized);
                // checked turns an overflowing sum into an OverflowException instead of letting it
                // wrap to a small value.
                expanded = checked(expanded + entry.Length);
                if (expanded > MaximumArchiveBytes)
                    throw Invalid(label, "ZIP expanded size exceeds the safety limit.");
                // Applies only to entries over 16 MiB. For example, 20 MiB declared from 10 KiB
                // compressed gives 20971520 / 10240 = 2048, which exceeds 1000 and is rejected.
                if (entry.CompressedLength > 0 && entry.Length > MaximumXmlBytes
                    && entry.Length / Math.Max(1, entry.CompressedLength) > 1000)
                    throw Invalid(label, "ZIP entry has an unsafe compression ratio: " + normalized);
            }
        }

        /// <summary>
        /// Matches the last segment of each normalized non-directory path, so the member may sit in
        /// any folder but must be unique. Returns null only when the member is absent and required
        /// is false.
        /// </summary>
        public static ZipArchiveEntry FindUniqueByBaseName(ZipArchive archive, string basename, bool required)
        {
            Validate(archive, "archive");
            IList<ZipArchiveEntry> matches = archive.Entries
                .Where(entry => !IsDirectory(entry)
                    && string.Equals(Path.GetFileName(Normalize(entry.FullName, "archive")), basename, StringComparison.OrdinalIgnoreCase))
                .ToList();
            if (matches.Count > 1)
                throw Invalid("archive", "ZIP contains multiple members named " + basename + ".");
            if (matches.Count == 0 && required)
                throw Invalid("archive", "ZIP is missing " + basename + ".");
            return matches.Count == 0 ? null : matches[0];
        }

        /// <summary>
        /// A null entry passes through as null, so optional members that are missing need no extra
        /// check. The declared length is checked first, then CopyLimited counts the real bytes in
        /// case the header understates them.
        /// </summary>
        public static byte[] ReadEntry(ZipArchiveEntry entry, long maximumBytes)
        {
            if (entry == null) return null;
            if (entry.Length > maximumBytes)
                throw Invalid("archive", "ZIP member exceeds its read limit: " + entry.FullName);
            using (Stream input = entry.Open())
            using (MemoryStream output = new MemoryStream())
            {
                CopyLimited(input, output, maximumBytes);
                return output.ToArray();
            }
        }

        public static XDocument ReadXml(ZipArchive archive, string basename, bool required)
        {
            byte[] bytes = ReadEntry(FindUniqueByBaseName(archive, basename, required), MaximumXmlBytes);
            if (bytes == null) return null;
            // Prohibiting DTDs, disabling the resolver and allowing zero entity characters blocks
            // entity expansion and external fetches, and the character cap bounds the parse.
            XmlReaderSettings settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
                MaxCharactersInDocument = MaximumXmlBytes,
                MaxCharactersFromEntities = 0
            };
            using (MemoryStream memory = new MemoryStream(bytes, false))
            using (XmlReader reader = XmlReader.Create(memory, settings))
            {
                // PreserveWhitespace keeps significant spaces in text nodes, and SetLineInfo keeps
                // positions for later diagnostics.
                return XDocument.Load(reader, LoadOptions.SetLineInfo | LoadOptions.PreserveWhitespace);
            }
        }

        public static void ExtractTo(ZipArchive archive, string destination, string label)
        {
            Validate(archive, label);
            string fullDestination = Path.GetFullPath(destination);
            Directory.CreateDirectory(fullDestination);
            string trimmed = fullDestination.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // The trailing separator stops a sibling such as "C:\out2\x" from passing a check
            // meant for "C:\out".
            string prefix = trimmed + Path.DirectorySeparatorChar;
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                if (IsRootDirectoryPlaceholder(entry)) continue;
                string normalized = Normalize(entry.FullName, label).Replace('/', Path.DirectorySeparatorChar);
                // Path.GetFullPath resolves the combined path, so the prefix test compares against
                // the real target location.
                string target = Path.GetFullPath(Path.Combine(fullDestination, normalized));
                if (!target.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    throw Invalid(label, "ZIP path escapes destination: " + entry.FullName);
                if (IsDirectory(entry))
                {
                    Directory.CreateDirectory(target);
                    continue;
                }
                string parent = Path.GetDirectoryName(target);
                if (!string.IsNullOrEmpty(parent)) Directory.CreateDirectory(parent);
                using (Stream input = entry.Open())
                using (FileStream output = new FileStream(target, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    CopyLimited(input, output, MaximumEntryBytes);
            }
        }

        /// <summary>
        /// Turns backslashes into slashes and rejects empty paths, a leading slash, and any colon
        /// (drive letters and similar forms).
        /// </summary>
        public static string Normalize(string value, string label)
        {
            string normalized = (value ?? string.Empty).Replace('\\', '/');
            if (normalized.Length == 0)
                throw Invalid(label, "ZIP contains an empty path.");
            if (normalized.StartsWith("/", StringComparison.Ordinal) || normalized.IndexOf(':') >= 0)
                throw Invalid(label, "ZIP contains a rooted path: " + value);
            string[] parts = normalized.Split('/');
            for (int i = 0; i < parts.Length; i++)
            {
                // Only one empty final segment is allowed. "word/media/" splits into "word",
                // "media" and "" and returns "word/media", while "a//b" is rejected.
                bool trailingDirectorySlash = i == parts.Length - 1 && parts[i].Length == 0;
                if (parts[i] == ".." || parts[i] == "." || (parts[i].Length == 0 && !trailingDirectorySlash))
                    throw Invalid(label, "ZIP contains a non-canonical path: " + value);
            }
            return string.Join("/", parts.Where(part => part.Length > 0).ToArray());
        }

        private static bool IsDirectory(ZipArchiveEntry entry)
        {
            return entry.FullName.EndsWith("/", StringComparison.Ordinal)
                || entry.FullName.EndsWith("\\", StringComparison.Ordinal);
        }

        /// <summary>
        /// Matches only zero-length entries whose names are made entirely of slashes or
        /// backslashes, such as "/".
        /// </summary>
        private static bool IsRootDirectoryPlaceholder(ZipArchiveEntry entry)
        {
            if (entry == null || entry.Length != 0 || !IsDirectory(entry) || string.IsNullOrEmpty(entry.FullName))
                return false;
            for (int i = 0; i < entry.FullName.Length; i++)
                if (entry.FullName[i] != '/' && entry.FullName[i] != '\\')
                    return false;
            return true;
        }

        private static bool IsSymbolicLink(ZipArchiveEntry entry)
        {
            // Read through reflection, so when no public int ExternalAttributes property exists
            // the entry is treated as not a link.
            System.Reflection.PropertyInfo attribute = entry.GetType().GetProperty(
                "ExternalAttributes", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            if (attribute == null || attribute.PropertyType != typeof(int)) return false;
            int value = (int)attribute.GetValue(entry, null);
            // The top four bits of the high 16 bits hold the Unix file type, and 0xA there marks a
            // symbolic link.
            const int posixFileTypeMask = unchecked((int)0xF0000000);
            const int posixSymbolicLink = unchecked((int)0xA0000000);
            return (value & posixFileTypeMask) == posixSymbolicLink;
        }

        /// <summary>
        /// The running total is checked before each write, so no chunk that would pass the limit
        /// reaches the target.
        /// </summary>
        private static void CopyLimited(Stream source, Stream target, long maximumBytes)
        {
            byte[] buffer = new byte[81920];
            long total = 0;
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                total += read;
                if (total > maximumBytes)
                    throw Invalid("archive", "Expanded ZIP member exceeded its declared safety limit.");
                target.Write(buffer, 0, read);
            }
        }

        private static NorravikBidException Invalid(string label, string message)
        {
            // A null label falls back to "ZIP" in the message.
            return new NorravikBidException("archive", "YH_ARCHIVE_UNSAFE", (label ?? "ZIP") + ": " + message);
        }
    }

    /// <summary>
    /// Filled while a template is rendered; the list fields are readonly and start empty, so
    /// callers add to them rather than replace them.
    /// </summary>
    internal sealed class NorravikTemplateRenderResult
    {
        public string DocxPath;
        public readonly IList<NorravikDownloadedAsset> DeferredPdfs = new List<NorravikDownloadedAsset>();
        public readonly IList<NorravikPdfAnchor> PdfAnchors = new List<NorravikPdfAnchor>();
        public readonly IList<string> RemovedPlaceholders = new List<string>();
        public readonly IList<string> FilledPlaceholders = new List<string>();
        public readonly IList<string> ExpectedImageNames = new List<string>();
        /// <summary>
        /// Holds Aspose.Words sections in a set, so adding the same section again has no effect.
        /// </summary>
        internal readonly ISet<Aspose.Words.Section> EmptyMaterialSections = new HashSet<Aspose.Words.Section>();
    }

    internal sealed class NorravikPdfAnchor
    {
        public string Marker;
        public string Placeholder;
        public int Sequence;
        public NorravikDownloadedAsset Asset;
    }

    internal sealed class NorravikPendingAssetAnchor
    {
        public string Marker;
        public string Placeholder;
        public bool PreviousWasPdf;
        public bool HasPreviousAsset;
        public NorravikDownloadedAsset Asset;
    }
}
