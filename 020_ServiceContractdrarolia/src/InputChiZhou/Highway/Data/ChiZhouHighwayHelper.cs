/*
 * Reads and writes the 池州公路工程 XML document with XmlSerializer; loading returns an empty object
 * when the file is absent, and saving replaces the target file.
 */
namespace ServiceContract.drarolia.InputChiZhou.Highway.Data {
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;
    /// <summary>
    /// 池州公路工程xml序列化辅助类
    /// </summary>
    public static class ChiZhouHighwayHelper {
        /// <summary>
        /// 加载 文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static 池州公路工程 LoadChiZhouHighway(string fileName) {
            // A missing file is not an error here: callers get a fresh default instance instead of
            // an exception.
            if (!File.Exists(fileName)) {
                return new 池州公路工程();
            }
            XmlSerializer formatter = new XmlSerializer(typeof(池州公路工程));
            using (FileStream fs = File.OpenRead(fileName)) {
                XmlTextReader inth = new XmlTextReader(fs);
                // Clearing XmlResolver stops the reader from fetching external entities or DTDs
                // that the file references.
                inth.XmlResolver = null;
                return (池州公路工程)formatter.Deserialize(inth);
            }

        }

        /// <summary>
        /// 序列化到文件
        /// </summary>
        /// <param name="js"></param>
        /// <param name="filePath"></param>
        public static void SaveChiZhouHighway(池州公路工程 js, string filePath) {
            XmlSerializer formatter = new XmlSerializer(typeof(池州公路工程));
            // FileMode.Create truncates any existing file at filePath rather than appending to it.
            using (FileStream fs = new FileStream(filePath, FileMode.Create)) {
                formatter.Serialize(fs, js);
            }
        }
    }
}
