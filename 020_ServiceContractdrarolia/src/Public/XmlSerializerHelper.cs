using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.Public
{
    /// <summary>
    /// XML 序列化读写
    /// </summary>
    public static class XmlSerializerHelper
    {
        /// <summary>
        /// 从文件读取对象
        /// </summary>
        /// <param name="path">文件</param>
        /// <param name="encoding">编码</param>
        /// <param name="throwOnError">出错时抛出；否则返回 default</param>
        public static T XmlDeserializeFromFile<T>(string path, Encoding encoding, bool throwOnError = true)
        {
            try
            {
                if (string.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));
                using (var reader = new StreamReader(path, encoding ?? Encoding.UTF8, true))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            catch
            {
                if (throwOnError) throw;
                return default(T);
            }
        }

        /// <summary>
        /// 将对象写入文件
        /// </summary>
        public static void XmlSerializeToFile(object o, string path, Encoding encoding)
        {
            if (o == null) throw new ArgumentNullException(nameof(o));
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
            var settings = new XmlWriterSettings { Indent = true, Encoding = encoding ?? Encoding.UTF8 };
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            using (var writer = XmlWriter.Create(stream, settings))
            {
                new XmlSerializer(o.GetType()).Serialize(writer, o);
            }
        }
    }

    public static class ReflactionHelper
    {
        /// <summary>
        /// 按名称取公共实例属性，不区分大小写
        /// </summary>
        public static System.Reflection.PropertyInfo GetPropertyIgnoreCase(Type type, string name)
        {
            return type.GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
        }
    }
}
