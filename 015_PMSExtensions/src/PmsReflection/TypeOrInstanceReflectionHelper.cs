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
        return data.GetType().GetProperty(fieldName, Flags);
    }

    public static PropertyInfo GetPropertyIgnoreCase(Type type, string fieldName)
    {
        if (type == null || string.IsNullOrEmpty(fieldName)) return null;
        return type.GetProperty(fieldName, Flags);
    }

    public static bool IsInheritFromGeneric(object instance, Type genericType)
    {
        if (!instance.GetType().IsGenericType || !genericType.IsGenericType)
        {
            return false;
        }

        var type1 = instance.GetType().GetGenericTypeDefinition();
        return type1 == genericType;
    }
}
