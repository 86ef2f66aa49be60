/*
 * Edits a saved DOCX package in place so that each section's document grid carries the described
 * line pitch and character spacing. The code loads word/document.xml and pairs each
 * section-properties element, in document order, with the description section at the same index.
 * It removes the grid when the pitch is not positive and otherwise sets linePitch in twips and
 * charSpace as given. The part is then rewritten, so this must run after the Aspose save and
 * before anything that reads the grid.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;

namespace AutoBidBrareliaCli
{
    /// <summary>
    /// Writes the described line pitch and character spacing into each section's
    /// <c>w:docGrid</c> element of a saved DOCX package.
    /// </summary>
    internal static class TemplateDocumentLayout
    {
        /// <summary>
        /// The WordprocessingML main namespace, used to match sectPr and docGrid and to qualify the
        /// linePitch and charSpace attributes.
        /// </summary>
        private static readonly XNamespace Word =
            "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        public static void ApplyDocumentGrid(string docxPath, TemplateDescription description)
        {
            Uri documentPartUri = new Uri("/word/document.xml", UriKind.Relative);
            using (Package package = Package.Open(
                docxPath,
                FileMode.Open,
                FileAccess.ReadWrite))
            {
                if (!package.PartExists(documentPartUri))
                    throw new InvalidDataException("Generated DOCX is missing word/document.xml.");
                PackagePart documentPart = package.GetPart(documentPartUri);
                XDocument document;
                using (Stream input = documentPart.GetStream(FileMode.Open, FileAccess.Read))
                {
                    document = XDocument.Load(input, LoadOptions.PreserveWhitespace);
                }

                // In WordprocessingML, the properties of each section except the last sit in its
                // final paragraph and the last section's properties close the body, so document
                // order matches section order.
                IList<XElement> sectionProperties = document
                    .Descendants(Word + "sectPr")
                    .ToList();
                if (sectionProperties.Count != description.Sections.Count)
                {
                    throw new InvalidDataException(
                        "Generated DOCX section grid count does not match the description.");
                }

                for (int index = 0; index < sectionProperties.Count; index++)
                {
                    TemplatePageDescription page = description.Sections[index].Page;
                    XElement existing = sectionProperties[index].Element(Word + "docGrid");
                    // A pitch of zero or less means no grid, and any existing grid is removed.
                    if (page.LinePitch <= 0d)
                    {
                        if (existing != null)
                            existing.Remove();
                        continue;
                    }

                    // A positive pitch needs a docGrid already written by Aspose; this code only
                    // updates one, it never creates one.
                    if (existing == null)
                    {
                        throw new InvalidDataException(
                            "Aspose did not create the required document grid for section " +
                            index + ".");
                    }

                    // Converts points to twips (×20), rounding halves away from zero, e.g. 15.6 pt
                    // gives 312. The checked cast throws on overflow instead of wrapping.
                    int twips = checked((int)Math.Round(
                        page.LinePitch * 20d,
                        MidpointRounding.AwayFromZero));
                    existing.SetAttributeValue(
                        Word + "linePitch",
                        twips.ToString(CultureInfo.InvariantCulture));
                    // CharacterSpace is written as it is, without unit conversion.
                    existing.SetAttributeValue(
                        Word + "charSpace",
                        page.CharacterSpace.ToString(CultureInfo.InvariantCulture));
                }

                // FileMode.Create truncates the part so that no old bytes remain after the new
                // XML.
                using (Stream output = documentPart.GetStream(FileMode.Create, FileAccess.Write))
                {
                    document.Save(output, SaveOptions.DisableFormatting);
                }
            }
        }
    }
}
