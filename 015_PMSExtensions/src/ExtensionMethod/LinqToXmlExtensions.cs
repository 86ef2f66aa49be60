/*
 * Reads an XElement attribute as a double, long, int, bool or string. It returns the given default
 * when the element or attribute is missing or its text doesn't parse.
 */
using System.Globalization;
using System.Xml.Linq;

namespace PMSExtensions.ExtensionMethod;

//https://learn.microsoft.com/en-us/archive/msdn-magazine/2007/february/linq-to-xml-tip-7-add-extension-methods-to-linq-to-xml-to-simplify-common-tasks
public static class LinqToXmlExtensions
{
    public static double AttrAsDouble(this XElement element, XName name, double def = 0)
    {
        // Float style with the invariant culture accepts "1.5" and "1e3", but not "1,5" or
        // thousands separators.
        return double.TryParse(element?.Attribute(name)?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : def;
    }

    public static long AttrAsInt64(this XElement element, XName name, long def = 0)
    {
        return long.TryParse(element?.Attribute(name)?.Value, out var result) ? result : def;
    }

    public static int AttrAsInt32(this XElement element, XName name, int def = 0)
    {
        return int.TryParse(element?.Attribute(name)?.Value, out var result) ? result : def;
    }

    public static bool AttrAsBool(this XElement element, XName name, bool def = false)
    {
        // bool.TryParse accepts "true" or "False" in any letter case, but not "1", which falls
        // back to def.
        return bool.TryParse(element?.Attribute(name)?.Value, out var result) ? result : def;
    }

    public static string AttrAsString(this XElement element, XName name, string def = "")
    {
        return element?.Attribute(name)?.Value ?? def;
    }
}
