/*
 * Reflection helpers that turn enum types into names, name-to-value dictionaries and display text,
 * and parse strings back into enum values. GetEnumDic works from the member names, while GetDic
 * and GetDicEx work from the values, which matters when two names share a value. GetDescription
 * and GetXmlEnumAttribute both locate the member by its ToString name and fall back to that name
 * when no attribute is present.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.Public
{
    public static class EnumHelper
    {
        /// <summary>
        /// 根据 enum value 返回对应的 enum name
        /// </summary>
        /// <typeparam name="T">that enum type</typeparam>
        /// <param name="status">enum value</param>
        /// <returns>return that enum name</returns>
        public static string GetEnumName<T>(this int status)
        {
            // Called as an extension on int, as status.GetEnumName<T>(). It returns null when no
            // member has that value and throws ArgumentException if T is not an enum.
            return System.Enum.GetName(typeof(T), status);
        }

        public static string[] GetNamesArr<T>()
        {
            return System.Enum.GetNames(typeof(T));
        }

        public static Dictionary<string, int> GetEnumDic<T>()
        {
            Dictionary<string, int> dic = new Dictionary<string, int>();
            System.Type type = typeof(T);
            System.Collections.Generic.List<string> names = GetNamesArr<T>().ToList();
            names.ForEach(item =>
            {
                // Each name is parsed and then formatted as a decimal string, so a member with
                // value 2 gives "2" and then 2. int.Parse throws OverflowException for values
                // outside the int range.
                string name = System.Enum.Format(type, System.Enum.Parse(type, item), "d");
                // Keys are the distinct names, so two names sharing a value both appear without a
                // collision.
                dic.Add(item, int.Parse(name));
            });
            return dic;
        }


        /// <summary>
        /// enum转换成对应key=value字典集合合
        /// </summary>
        /// <typeparam name="TEnum">枚举类型，如typeof(枚举名)</typeparam>
        /// <returns>返回key=value字典集合合</returns>
        public static Dictionary<string, int> GetDic<TEnum>()
        {
            Dictionary<string, int> dic = new Dictionary<string, int>();
            System.Type type = typeof(TEnum);
            System.Array arrays = System.Enum.GetValues(type);
            foreach (var array in arrays)
            {
                // The (int) unboxing succeeds only for int-backed enums. Two names sharing one
                // value produce the same ToString twice, and Add then throws ArgumentException.
                dic.Add(array.ToString(), (int)array);
            }
            return dic;
        }

        /// <summary>
        /// enum转换成对应key=value字典集合合
        /// </summary>
        /// <typeparam name="TEnum">枚举类型，如typeof(枚举名)</typeparam>
        /// <returns>返回key=value字典集合合</returns>
        public static Dictionary<string, string> GetDicEx<TEnum>()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            System.Type type = typeof(TEnum);
            System.Array arrays = System.Enum.GetValues(type);
            foreach (var array in arrays)
            {
                // The same duplicate-value rule as GetDic applies; each value maps to its
                // description text.
                dic.Add(array.ToString(), GetDescription((System.Enum)array));
            }
            return dic;
        }

        public static string GetDescription(System.Enum en)
        {
            System.Type type = en.GetType();
            // For a combined flags value or an undefined value, ToString gives "A, B" or a number,
            // no member matches, and the method returns that string.
            System.Reflection.MemberInfo[] memberInfo = type.GetMember(en.ToString());
            if (memberInfo != null && memberInfo.Length > 0)
            {
                // Only the first DescriptionAttribute declared directly on the member is read.
                object[] attrs = memberInfo[0].GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false) as System.ComponentModel.DescriptionAttribute[];
                if (attrs != null && attrs.Length > 0)
                {
                    return ((System.ComponentModel.DescriptionAttribute)attrs[0]).Description;
                }
            }

            return en.ToString();
        }

        public static string GetXmlEnumAttribute(System.Enum en)
        {
            System.Type type = en.GetType();
            System.Reflection.MemberInfo[] memberInfo = type.GetMember(en.ToString());
            if (memberInfo != null && memberInfo.Length > 0)
            {
                // Only the first XmlEnumAttribute on the member counts; its Name is returned as
                // written.
                object[] attrs = memberInfo[0].GetCustomAttributes(typeof(XmlEnumAttribute), false) as XmlEnumAttribute[];
                if (attrs != null && attrs.Length > 0)
                {
                    return ((XmlEnumAttribute)attrs[0]).Name;
                }
            }

            return en.ToString();
        }
        public static T StringToEnumValue<T>(string sValue)
        {
            // Matching is case-sensitive and also accepts numeric strings and comma-separated
            // names; an unknown name throws ArgumentException.
            return (T)System.Enum.Parse(typeof(T), sValue);
        }
    }
}
