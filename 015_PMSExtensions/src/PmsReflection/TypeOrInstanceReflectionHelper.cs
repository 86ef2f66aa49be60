/*
 * Finds public instance fields and properties by name without regard to letter case, on a type or
 * on an object's runtime type, and returns null for null input or no match. It also tells whether
 * an object's class chain includes a given generic type.
 */
using System;
using System.Reflection;

namespace PMSExtensions.PmsReflection;

public static class TypeOrInstanceReflectionHelper
{
    private static BindingFlags Flags => BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance;

    public static FieldInfo GetFieldIgnoreCase(object data, string fieldName)
    {
        if (data == null || string.IsNullOrEmpty(fieldName)) return null;
        return data.GetType().GetField(fieldName, Flags);
    }

    public static FieldInfo GetFieldIgnoreCase(Type type, string fieldName)
    {
        if (type == null || string.IsNullOrEmpty(fieldName)) return null;
        return type.GetField(fieldName, Flags);
    }

    public static PropertyInfo GetPropertyIgnoreCase(object data, string fieldName)
    {
        if (data == null || string.IsNullOrEmpty(fieldName)) return null;
        // If two properties differ only in letter case, GetProperty throws
        // AmbiguousMatchException.
        return data.GetType().GetProperty(fieldName, Flags);
    }

    public static PropertyInfo GetPropertyIgnoreCase(Type type, string fieldName)
    {
        if (type == null || string.IsNullOrEmpty(fieldName)) return null;
        return type.GetProperty(fieldName, Flags);
    }

    /// <summary>
    /// genericType must be an open definition such as typeof(List&lt;&gt;), so a class Foo :
    /// List&lt;int&gt; matches through its base type. Interfaces aren't checked, and a null
    /// instance throws.
    /// </summary>
    public static bool IsInheritFromGeneric(object instance, Type genericType)
    {
        if (!genericType.IsGenericType)
        {
            return false;
        }

        for (var type1 = instance.GetType(); type1 != null; type1 = type1.BaseType)
        {
            if (type1.IsGenericType && type1.GetGenericTypeDefinition() == genericType) return true;
        }
        return false;
    }
}
