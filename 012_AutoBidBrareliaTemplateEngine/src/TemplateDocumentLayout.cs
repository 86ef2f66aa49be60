/*
 * Sets the document grid of each section directly in the saved WordprocessingML, using
 * System.IO.Packaging to rewrite word/document.xml in place. Section property elements are matched
 * to described sections by position, so their counts must be equal. A section without a positive
 * line pitch loses its grid element. Any other section must already have one, and its line pitch
 * and character spacing are overwritten.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;

namespace AutoBidBrareliaTemplateEngine
{
    internal static class TemplateDocumentLayout
    {
        private static readonly XNamespace Word =
            "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        public static void ApplyDocumentGrid(string docxPath, TemplateDescription description)
        {
            Uri documentUri = new Uri("/word/document.xml", UriKind.Relative);
            using (Package package = Package.Open(
                docxPath,
                FileMode.Open,
                FileAccess.ReadWrite))
            {
                if (!package.PartExists(documentUri))
                {
                    throw new InvalidDataException(
                        "Generated DOCX is missing word/document.xml.");
                }

                PackagePart part = package.GetPart(documentUri);
                XDocument document;
                using (Stream input = part.GetStream(FileMode.Open, FileAccess.Read))
                {
                    document = XDocument.Load(input, LoadOptions.PreserveWhitespace);
                }

                // Earlier sections keep sectPr inside paragraph properties and the last sits at
                // the end of the body, so document order gives section order.
                var sectionProperties = document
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
                    XElement docGrid = sectionProperties[index].Element(Word + "docGrid");
                    // Zero or negative pitch means no grid for this section, so any grid Aspose
                    // wrote is removed.
                    if (page.LinePitch <= 0d)
                    {
                        if (docGrid != null) docGrid.Remove();
                        continue;
                    }

                    if (docGrid == null)
                    {
                        throw new InvalidDataException(
                            "Aspose did not create the required document grid for section " +
                            index + ".");
                    }
                    // Points become twips at 20 per point, rounding halves away from zero: 15.6
                    // gives 312 and 15.625 gives 313. checked throws on int overflow.
                    int linePitchTwips = checked((int)Math.Round(
                        page.LinePitch * 20d,
                        MidpointRounding.AwayFromZero));
                    docGrid.SetAttributeValue(
                        Word + "linePitch",
                        linePitchTwips.ToString(CultureInfo.InvariantCulture));
                    // The character spacing is written as given, with no unit conversion.
                    docGrid.SetAttributeValue(
                        Word + "charSpace",
                        page.CharacterSpace.ToString(CultureInfo.InvariantCulture));
                }

                // FileMode.Create truncates the part before writing, and DisableFormatting keeps
                // the whitespace exactly as it was loaded.
                using (Stream output = part.GetStream(FileMode.Create, FileAccess.Write))
                {
                    document.Save(output, SaveOptions.DisableFormatting);
                }
            }
        }
    }
}
