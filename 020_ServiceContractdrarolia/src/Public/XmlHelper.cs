/*
 * Helpers for exchange-file XML. ValidateXml checks a file on disk against a schema. A reflection
 * pass replaces null or empty string properties with two spaces across an object graph; it walks
 * collections element by element and descends into nested class-typed properties.
 * ConvertInt2XmlEnumIndex maps an integer code to the enum member whose XmlEnum name spells that
 * number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Schema;
using System.Xml.Serialization;
using PMSFramework;

namespace ServiceContract.drarolia.Public
{
    /// <summary>
    /// 浙江地方造价增项帮助类
    /// </summary>
    public static class XmlHelper
    {
        public static bool ValidateXml(string schemaPath, string xmlPath, out string errorMesage)
        {
            var errors = "";
            // If either file is missing, nothing is validated and the method returns true with an
            // empty message; load errors are not caught and propagate.
            if (System.IO.File.Exists(schemaPath) && System.IO.File.Exists(xmlPath))
            {
                var schemaSet = new System.Xml.Schema.XmlSchemaSet();
                schemaSet.Add("", schemaPath);
                var xdocs = System.Xml.Linq.XDocument.Load(xmlPath);
                // Each validation message is appended with a trailing semicolon, so any schema
                // error makes the result false.
                xdocs.Validate(schemaSet, (o, a) => { errors = errors + a.Message + ";"; });
            }
            errorMesage = errors;
            return  "".Equals(errors); 
        } 

        // 保存非法的的字符串 防止EP报错
        public static void SetNullStringProperty2Blank(object xmlEntites)
        {
            if (xmlEntites is IEnumerable)
            {
                var entites = xmlEntites as IEnumerable;
                foreach (var entity in entites)
                    SetNullStringValue(entity);
            }
            else
                SetNullStringValue(xmlEntites);
        }

        private static void SetNullStringValue(object xmlEntites)
        {
            var propertys = xmlEntites.GetType().GetProperties();
            foreach (var info in propertys)
                if (info.PropertyType == typeof (string))
                {
                    var stringV = info.GetValue(xmlEntites, null);
                    // Both null and empty strings become two spaces; other values, including
                    // whitespace-only ones, are kept.
                    if (stringV == null || stringV.Equals(""))
                        info.SetValue(xmlEntites, "  ", null);
                }
                else if (info.PropertyType.IsClass)
                {
                    // Nested objects and collections are handled by recursing through
                    // SetNullStringProperty2Blank; null references are left as they are.
                    var prop = info.GetValue(xmlEntites, null);
                    if (prop != null)
                        SetNullStringProperty2Blank(prop);
                }
        }

        /// <summary>
        /// Returns the member whose XmlEnum name equals the number's text; for example, a member
        /// marked XmlEnum("2") is returned for fileLxInt 2. Every member needs an XmlEnum attribute
        /// and an int underlying type. When nothing matches, the member with value 0 is returned.
        /// </summary>
        public static T  ConvertInt2XmlEnumIndex<T>(int fileLxInt)
        {
            var retInt = 0;
            if (typeof (T).IsEnum)
            {
                foreach (var enumItem in Enum.GetValues(typeof (T)))
                {
                     FieldInfo fi  = typeof(T).GetField(enumItem.ToString());
                    var xmlEnumAttr = Attribute.GetCustomAttributes(fi).OfType<XmlEnumAttribute>().First();
                    if (xmlEnumAttr.Name.Equals(fileLxInt.ToString()))
                    {
                        retInt =(int)enumItem; 
                    }
                }
            }

            return (T) Enum.ToObject(typeof (T), retInt);
        }
    }
}
