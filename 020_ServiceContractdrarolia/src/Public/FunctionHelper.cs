/*
 * Fills a new T by matching each public property of T to a source property with the same name,
 * ignoring case. Properties with no match on the source get fixed defaults from GetDefaultValue.
 */
using System;
using System.Reflection;
using System.Windows;

namespace ServiceContract.drarolia.Public
{
    public static class FunctionHelper
    {
        public static T CopyStructFrom<T>(object source)
        {
            // Creates T by its full type name from T's own assembly, so T needs a parameterless
            // constructor. For a struct, the boxed instance is filled and then unboxed, so the
            // copied values survive.
            object resultobj = typeof(T).Assembly.CreateInstance(typeof(T).ToString());
            CopyAllFields<T>(source, resultobj);
            return (T)resultobj;
        }
        public static void CopyAllFields<T>(object source, Object resultobj)
        {
            foreach (var prop in typeof(T).GetProperties())
            {
                // Every public property of T is written, so each one needs a setter; source
                // properties that T lacks are ignored.
                prop.SetValue(resultobj, GetValue(source, source.GetType(), prop), null);
            }
        }

        private static object GetValue(object source, System.Type sourceType, PropertyInfo fieldInfo)
        {
            if (ReflactionHelper.GetPropertyIgnoreCase(sourceType, fieldInfo.Name) != null)
            {
                return ReflactionHelper.GetPropertyIgnoreCase(sourceType, fieldInfo.Name).GetValue(source, null);
            }
            else
            {
                return GetDefaultValue(fieldInfo);
            }
        }

        private static object GetDefaultValue(PropertyInfo fieldInfo)
        {
            if (IsNum(fieldInfo.PropertyType))
            {
                // A numeric property gets the int -1, except a byte property, which gets 255
                // through an unchecked cast.
                return fieldInfo.PropertyType == typeof(byte) ? (object)unchecked((byte)-1) : -1;
            }
            else if (IsBool(fieldInfo.PropertyType))
            {
                return false;
            }
            else if (IsGuid(fieldInfo.PropertyType))
            {
                // A missing Guid gets a new random value rather than Guid.Empty.
                return Guid.NewGuid();
            }
            else return null;
        }

        public static bool IsGuid(Type type)
        {
            return type == typeof(Guid);
        }

        public static bool IsBool(Type type)
        {
            return type == typeof(bool);
        }

        public static bool IsNum(Type type)
        {
            return type == typeof(int) || type == typeof(double) || type == typeof(byte);
        }
    }
}
