/*
 * Reads a PmsIndexs tree from an XML file. When the file is absent it returns an empty default
 * tree whose lists are already created.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.InputSS.XmlHelper
{
    public static class DzpbVarHelper
    {
        public static PmsIndexs LoadWholeProject(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return new PmsIndexs();
            }

            var serializer = new XmlSerializer(typeof(PmsIndexs));

            using (var file = File.OpenRead(fileName))
            {
                var xmlReader = new XmlTextReader(file);
                // A null resolver keeps the reader from loading external DTDs or entities that the
                // file references.
                xmlReader.XmlResolver = null;
                return (PmsIndexs)serializer.Deserialize(xmlReader);
            }
        }
    }
}
