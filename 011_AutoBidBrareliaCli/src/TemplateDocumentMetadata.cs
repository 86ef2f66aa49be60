/*
 * Strips identifying metadata from a generated DOCX and then checks that none remains. Clear
 * empties the built-in properties and removes custom properties on the in-memory document before
 * it is saved. SanitizePackage then opens the saved package, deletes the listed elements from the
 * core and app property parts, and deletes the custom-properties part and any thumbnail parts
 * together with the package relationships that point at them. AssertSanitized reopens the package
 * read-only and throws if any listed element still has text, if custom properties exist, or if a
 * thumbnail remains. The generator calls them in this order: Clear, Save, SanitizePackage,
 * AssertSanitized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;
using Aspose.Words;
using Aspose.Words.Properties;

namespace AutoBidBrareliaCli
{
    /// <summary>
    /// Removes author, time and custom metadata from generated documents.
    /// </summary>
    internal static class TemplateDocumentMetadata
    {
        /// <summary>
        /// Matched by local name alone, ignoring namespace, with case-sensitive ordinal comparison.
        /// SanitizePackage removes these elements entirely, while the assertion rejects only those
        /// that have non-blank text.
        /// </summary>
        private static readonly ISet<string> ForbiddenCoreProperties =
            new HashSet<string>(StringComparer.Ordinal)
            {
                "creator",
                "lastModifiedBy",
                "created",
                "modified",
                "lastPrinted",
                "title",
                "subject",
                "description",
                "keywords",
                "category",
                "contentStatus",
                "revision"
            };

        /// <summary>
        /// The same matching rules applied to the application properties part.
        /// </summary>
        private static readonly ISet<string> ForbiddenApplicationProperties =
            new HashSet<string>(StringComparer.Ordinal)
            {
                "Company",
                "Manager",
                "Template",
                "TotalTime"
            };

        /// <summary>
        /// Empty strings, DateTime.MinValue and zeros are written by Save, and the listed core and
        /// app elements are removed from the saved parts afterwards.
        /// </summary>
        public static void Clear(Document document)
        {
            if (document == null)
                throw new ArgumentNullException("document");

            BuiltInDocumentProperties properties = document.BuiltInDocumentProperties;
            properties.Author = string.Empty;
            properties.LastSavedBy = string.Empty;
            properties.Company = string.Empty;
            properties.Manager = string.Empty;
            properties.Title = string.Empty;
            properties.Subject = string.Empty;
            properties.Comments = string.Empty;
            properties.Keywords = string.Empty;
            properties.Category = string.Empty;
            properties.ContentStatus = string.Empty;
            properties.ContentType = string.Empty;
            properties.Template = string.Empty;
            properties.HyperlinkBase = string.Empty;
            properties.CreatedTime = DateTime.MinValue;
            properties.LastSavedTime = DateTime.MinValue;
            properties.LastPrinted = DateTime.MinValue;
            properties.RevisionNumber = 0;
            properties.TotalEditingTime = 0;
            properties.Version = 0;
            document.CustomDocumentProperties.Clear();
        }

        /// <summary>
        /// A missing core or app part passes the check. The custom part fails only if it contains a
        /// property element. A thumbnail is any part whose URI starts with "/docProps/thumbnail.",
        /// ignoring case, e.g. "/docProps/thumbnail.jpeg".
        /// </summary>
        public static void AssertSanitized(string docxPath)
        {
            using (Package package = Package.Open(docxPath, FileMode.Open, FileAccess.Read))
            {
                AssertPartHasNoValues(
                    package,
                    new Uri("/docProps/core.xml", UriKind.Relative),
                    ForbiddenCoreProperties);
                AssertPartHasNoValues(
                    package,
                    new Uri("/docProps/app.xml", UriKind.Relative),
                    ForbiddenApplicationProperties);
                Uri customUri = new Uri("/docProps/custom.xml", UriKind.Relative);
                if (package.PartExists(customUri) &&
                    ReadXml(package.GetPart(customUri)).Descendants()
                        .Any(element => element.Name.LocalName == "property"))
                {
                    throw new InvalidDataException(
                        "Generated DOCX contains custom document properties.");
                }
                if (package.GetParts().Any(part => part.Uri.OriginalString.StartsWith(
                    "/docProps/thumbnail.",
                    StringComparison.OrdinalIgnoreCase)))
                {
                    throw new InvalidDataException("Generated DOCX contains an embedded thumbnail.");
                }
            }
        }

        public static void SanitizePackage(string docxPath)
        {
            using (Package package = Package.Open(docxPath, FileMode.Open, FileAccess.ReadWrite))
            {
                RemoveElements(
                    package,
                    new Uri("/docProps/core.xml", UriKind.Relative),
                    ForbiddenCoreProperties);
                RemoveElements(
                    package,
                    new Uri("/docProps/app.xml", UriKind.Relative),
                    ForbiddenApplicationProperties);
                Uri customUri = new Uri("/docProps/custom.xml", UriKind.Relative);
                if (package.PartExists(customUri))
                    DeletePartAndRelationships(package, customUri);
                // ToList takes a copy of the list first, so deleting parts does not change the
                // collection being enumerated.
                foreach (PackagePart thumbnail in package.GetParts()
                    .Where(part => part.Uri.OriginalString.StartsWith(
                        "/docProps/thumbnail.",
                        StringComparison.OrdinalIgnoreCase))
                    .ToList())
                {
                    DeletePartAndRelationships(package, thumbnail.Uri);
                }
            }
        }

        private static void AssertPartHasNoValues(
            Package package,
            Uri uri,
            ISet<string> forbiddenNames)
        {
            if (!package.PartExists(uri))
                return;
            XDocument document = ReadXml(package.GetPart(uri));
            // element.Value joins all descendant text, so a parent element is rejected when any
            // text below it is non-blank. Whitespace-only text counts as empty.
            foreach (XElement element in document.Descendants())
            {
                if (forbiddenNames.Contains(element.Name.LocalName) &&
                    !string.IsNullOrWhiteSpace(element.Value))
                {
                    throw new InvalidDataException(
                        "Generated DOCX contains forbidden metadata: " + element.Name.LocalName);
                }
            }
        }

        private static void RemoveElements(Package package, Uri uri, ISet<string> forbiddenNames)
        {
            if (!package.PartExists(uri))
                return;
            PackagePart part = package.GetPart(uri);
            XDocument document = ReadXml(part);
            // Matches are collected before removal, because removing elements while Descendants is
            // still enumerating would break the iteration. Removing an element also removes its
            // children.
            foreach (XElement element in document.Descendants()
                .Where(element => forbiddenNames.Contains(element.Name.LocalName))
                .ToList())
            {
                element.Remove();
            }
            // The whole part is rewritten, and FileMode.Create truncates the old content first.
            using (Stream output = part.GetStream(FileMode.Create, FileAccess.Write))
            {
                document.Save(output, SaveOptions.DisableFormatting);
            }
        }

        /// <summary>
        /// Looks only at package-level relationships with internal targets. Each target is resolved
        /// against its source, so a root relationship targeting "docProps/custom.xml" matches
        /// "/docProps/custom.xml". These relationships are deleted before the part so that none is
        /// left pointing at a missing part.
        /// </summary>
        private static void DeletePartAndRelationships(Package package, Uri uri)
        {
            foreach (PackageRelationship relationship in package.GetRelationships()
                .Where(rel => rel.TargetMode == TargetMode.Internal &&
                    PackUriHelper.ComparePartUri(
                        PackUriHelper.ResolvePartUri(rel.SourceUri, rel.TargetUri),
                        uri) == 0)
                .ToList())
            {
                package.DeleteRelationship(relationship.Id);
            }
            package.DeletePart(uri);
        }

        private static XDocument ReadXml(PackagePart part)
        {
            using (Stream input = part.GetStream(FileMode.Open, FileAccess.Read))
            {
                // Whitespace is kept so that rewritten parts keep their existing text content
                // unchanged.
                return XDocument.Load(input, LoadOptions.PreserveWhitespace);
            }
        }
    }
}
