/*
 * Reads and writes a 浙江公路工程 object tree as an XML file through XmlSerializer.
 */
namespace ServiceContract.drarolia.InputZheJiang.HighWay21.Data {
    using System.Xml;
    using System.Xml.Serialization;

    public static class ZheJiangHighwayHelper {
        public static 浙江公路工程 LoadZheJiangHighway(string fileName) {
            // A missing file yields a new, empty 浙江公路工程 instead of an exception.
            if (!System.IO.File.Exists(fileName))
            {
                return new 浙江公路工程();
            }
            XmlSerializer formatter = new XmlSerializer(typeof(浙江公路工程));
            XmlTextReader reader;
            using (System.IO.FileStream stream = System.IO.File.OpenRead(fileName)) {
                reader = new XmlTextReader(stream);
                // A null resolver keeps the reader from fetching external DTDs or entities named
                // in the file.
                reader.XmlResolver = null;
                return (浙江公路工程)formatter.Deserialize(reader);
            }

        }

        //保存浙江概预算信息
        public static void SaveZhejiangHighway(浙江公路工程 js, string filePath)
        {
            var xmlFormat = new XmlSerializer(typeof(浙江公路工程));

            // FileMode.Create truncates any existing file, so each save replaces it whole.
            using (var writer = new System.IO.FileStream(filePath, System.IO.FileMode.Create))
            {
                xmlFormat.Serialize(writer, js);
            }

        }

    }
}
