/*
 * Reads and writes a ZaoJiaWenJian document as XML through XmlSerializer. Loading a file that does
 * not exist returns a new empty instance rather than throwing.
 */
namespace ServiceContract.drarolia.InputChiZhou.Water.Data
{
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;

    public static class ChiZhouWaterHelper
    {
        public static ZaoJiaWenJian LoadChiZhouWater(string fileName)
        {
            if (File.Exists(fileName) == false)
            {
                return new ZaoJiaWenJian();
            }
            var xmlSerialize = new XmlSerializer(typeof(ZaoJiaWenJian));
            using (var stream = System.IO.File.OpenRead(fileName))
            {
                var reader = new XmlTextReader(stream);
                // With a null resolver, the reader does not fetch any external DTD or entity that
                // the file refers to.
                reader.XmlResolver = null;
                return (ZaoJiaWenJian)xmlSerialize.Deserialize(reader);
            }
        }

        public static void SaveChiZhouWater(ZaoJiaWenJian js, string filePath)
        {
            var xmlSerialize = new XmlSerializer(typeof(ZaoJiaWenJian));
            // FileMode.Create truncates an existing file, so the saved XML replaces its whole
            // content.
            using (var fs = new FileStream(filePath, FileMode.Create))
            {
                xmlSerialize.Serialize(fs, js);
            }
        }
    }
}
