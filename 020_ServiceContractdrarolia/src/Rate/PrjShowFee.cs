/*
 * Writes a list of PmsShowFee to an XML file, indented with four spaces and CRLF line breaks, in
 * the caller's encoding. The serializer is built from the list's runtime type, so the root gets
 * XmlSerializer's default name for List<PmsShowFee>.
 */
using ServiceContract.drarolia.Rate;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.Rate
{
    public class PrjShowFee
    {
        public static void XmlSerializeToFile(List<PmsShowFee> o, string path, Encoding encoding)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            // FileMode.Create replaces an existing file. Because the stream opens before the null
            // checks, a null list or encoding throws only after the file has been created or
            // emptied.
            using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                XmlSerializeInternal(file, o, encoding);
            }
        }

        private static void XmlSerializeInternal(Stream stream, object o, Encoding encoding)
        {
            if (o == null)
                throw new ArgumentNullException(nameof(o));
            if (encoding == null)
                throw new ArgumentNullException(nameof(encoding));
            XmlSerializer xmlSerializer = new XmlSerializer(o.GetType());
            XmlWriterSettings settings = new XmlWriterSettings()
            {
                Indent = true,
                NewLineChars = "\r\n",
                Encoding = encoding,
                IndentChars = "    "
            };
            using (XmlWriter xmlWriter = XmlWriter.Create(stream, settings))
            {
                xmlSerializer.Serialize(xmlWriter, o);
                xmlWriter.Close();
            }
        }
    }
}
