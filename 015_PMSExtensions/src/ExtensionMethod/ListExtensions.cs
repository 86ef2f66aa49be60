/*
 * Adds a string to a list only when it has visible content; null, empty and whitespace-only
 * strings are skipped.
 */
using System.Collections.Generic;

namespace PMSExtensions.ExtensionMethod;

public static class ListExtensions
{
    public static void AddIfNotEmpty(this IList<string> list, string itemToBeAdd)
    {
        if (string.IsNullOrWhiteSpace(itemToBeAdd)) return;
        list.Add(itemToBeAdd);
    }
}
