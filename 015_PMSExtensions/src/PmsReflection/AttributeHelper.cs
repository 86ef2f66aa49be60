using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PMSExtensions.PmsReflection;

public static class AttributeHelper
{
    public static T GetAttribute<T>(Type type) where T : Attribute
    {
        return type?.GetCustomAttributes(typeof(T), false).OfType<T>().FirstOrDefault();
    }

    public static IEnumerable<T> GetAttributes<T>(Type type) where T : Attribute
    {
        return type == null ? Enumerable.Empty<T>() : type.GetCustomAttributes(typeof(T), false).OfType<T>();
    }
}

public static class AssemblyReflectionHelper
{
    // Types of the assembly that can stand as T; types that fail to load are skipped.
    public static IEnumerable<Type> GetTypes<T>(Assembly assembly)
    {
        if (assembly == null) return Enumerable.Empty<Type>();
        Type[] types;
        try
        {
            types = assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            types = ex.Types.Where(t => t != null).ToArray();
        }
        return types.Where(t => typeof(T).IsAssignableFrom(t));
    }
}
