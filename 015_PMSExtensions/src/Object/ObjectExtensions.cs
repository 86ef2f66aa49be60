/*
 * Uses reflection on T to pick the properties that have both a public get accessor and a public
 * set accessor. It walks those properties and branches on whether each property's type is a class.
 */
using System.Linq;
using System.Reflection;

namespace PMSExtensions.Object;

public static class ObjectExtensions
{
    
    private static bool PropertyCanReadAndWrite(PropertyInfo propertyInfo)
    {
        return propertyInfo.GetSetMethod() != null && propertyInfo.GetGetMethod() != null;
    }

    private static void CopyProperties<T>(T sourceObject, T destinationObject)
    {
        var properties = typeof(T).GetProperties(BindingFlags.Public|BindingFlags.NonPublic).Where(PropertyCanReadAndWrite);
        foreach (var property in properties)
        {
            if(property.PropertyType.IsClass)
            {
            }
        }

    }
    
    public static void CopyTo<T>(this T sourceObject,T destinationObject)
    {
    }
}
