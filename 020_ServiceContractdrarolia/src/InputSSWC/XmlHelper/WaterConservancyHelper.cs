/*
 * Loads and saves the 浙江省水利工程建设项目 object graph as XML through XmlSerializer.
 */
namespace ServiceContract.drarolia.InputSSWC.XmlHelper
{
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// 水利工程建设项目xml帮助类
    /// </summary>
    public static class WaterConservancyHelper
    {
        public static 浙江省水利工程建设项目 LoadWaterConservancy(string fileName)
        {
            if (!File.Exists(fileName))
            {
                // A missing file yields a new empty object rather than an exception.
                return new 浙江省水利工程建设项目();
            }
            else
            {
                var xs = new XmlSerializer(typeof(浙江省水利工程建设项目));
                using (var fs = File.OpenRead(fileName))
                {
                    XmlTextReader xmlReader = new XmlTextReader(fs);
                    // Without a resolver, external resources the file refers to are not fetched
                    // during reading.
                    xmlReader.XmlResolver = null;
                    return (浙江省水利工程建设项目)xs.Deserialize(xmlReader);
                }
            }
        }

        public static void SaveWaterConservancy(浙江省水利工程建设项目 js, string filePath)
        {
            var xs = new XmlSerializer(typeof(浙江省水利工程建设项目));
            // FileMode.Create truncates an existing file, so the whole object replaces its
            // previous contents.
            using (FileStream fs1 = new FileStream(filePath, FileMode.Create))
            {
                xs.Serialize(fs1, js);
            }
        }
    }

}
