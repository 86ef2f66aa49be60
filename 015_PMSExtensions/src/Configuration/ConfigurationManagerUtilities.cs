/*
 * Reads single entries from a configuration section that the configuration system returns as a
 * Hashtable, and converts them to string, int, bool, double or DateTime. Every public getter
 * follows the same path: DictionarySection fetches the section, GetDictionarySectionValue looks up
 * the key, GetDictionarySectionValueAsIConvertible keeps the value only if it implements
 * IConvertible, and the getter then converts it. Nothing is stored between calls, so each call
 * asks ConfigurationManager for the section again.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Globalization;

namespace PMSExtensions.Configuration;

public static class ConfigurationManagerUtilities
{
    #region hashtable section

    private static Hashtable DictionarySection(string sectionPath)
    {
        var section = ConfigurationManager.GetSection(sectionPath);
        // A missing section, or one of another type, becomes an empty table. A wrong section path
        // therefore reads as an absent key, and the getters return their defaults.
        if (!(section is Hashtable hashtable)) return new Hashtable();

        return hashtable;
    }

    private static object GetDictionarySectionValue(string sectionPath, string key)
    {
        if (string.IsNullOrEmpty(key)) throw new ArgumentNullException(key);
        var hashtable = DictionarySection(sectionPath);
        if (!hashtable.ContainsKey(key)) return null;
        return hashtable[key];
    }

    private static bool GetDictionarySectionValueAsIConvertible(string sectionPath, string key,
        out IConvertible convertible)
    {
        var value = GetDictionarySectionValue(sectionPath, key);
        // A null value, or one that doesn't implement IConvertible, yields false, which each
        // getter turns into null, 0, false or default(DateTime).
        convertible = value as IConvertible;
        return convertible != null;
    }

    public static string DictionarySectionValueAsString(string sectionPath, string key)
    {
        var getResult = GetDictionarySectionValueAsIConvertible(sectionPath, key, out var convertible);
        return getResult ? convertible.ToString(CultureInfo.InvariantCulture) : null;
    }

    public static int DictionarySectionValueAsInt(string sectionPath, string key)
    {
        var getResult = GetDictionarySectionValueAsIConvertible(sectionPath, key, out var convertible);
        // A string such as "12" is parsed with the current culture. Text that isn't a number
        // throws FormatException instead of returning 0.
        return getResult ? convertible.ToInt32(CultureInfo.CurrentCulture) : 0;
    }

    public static bool DictionarySectionValueAsBool(string sectionPath, string key)
    {
        var getResult = GetDictionarySectionValueAsIConvertible(sectionPath, key, out var convertible);
        return getResult && convertible.ToBoolean(CultureInfo.CurrentCulture);
    }

    public static double DictionarySectionValueAsDouble(string sectionPath, string key)
    {
        var getResult = GetDictionarySectionValueAsIConvertible(sectionPath, key, out var convertible);
        return getResult ? convertible.ToDouble(CultureInfo.InvariantCulture) : 0;
    }

    public static DateTime DictionarySectionValueAsDateTime(string sectionPath, string key)
    {
        var getResult = GetDictionarySectionValueAsIConvertible(sectionPath, key, out var convertible);
        return !getResult ? default : convertible.ToDateTime(CultureInfo.InvariantCulture);
    }

    #endregion hashtable section
}
