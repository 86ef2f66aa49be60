/*
 * Registers concrete types assignable to T under product names and creates instances of them by
 * name with Activator. A name comes from GenericsFactoryProductAttribute on the class, or from the
 * class name when the attribute or its Name is null. The assembly scans skip abstract types and
 * interfaces. All Register overloads, Count and the lookups share one dictionary, and the first
 * type registered under a name keeps it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PMSExtensions.PmsReflection;

namespace PMSExtensions.DesignPattern.SimpleFactory;

/// <summary>
/// AllowMultiple lets one class carry several names. RegisterAllInAssemblyMultipleAliases registers
/// the class under each of them, while the single-name paths use one attribute.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class GenericsFactoryProductAttribute : Attribute
{
    public string Name { get; set; }

    public GenericsFactoryProductAttribute()
    {
        Name = null;
    }

    public GenericsFactoryProductAttribute(string name)
    {
        Name = name;
    }
}

public class GenericsFactory<T> where T : class
{
    private readonly IDictionary<string, Type> _productsTypes;

    private static string GetProductNameByCustomAttribute(Type type)
    {
        return AttributeHelper.GetAttribute<GenericsFactoryProductAttribute>(type)?.Name ?? type.Name;
    }

    private static IEnumerable<string> GetProductNameByCustomAttributes(Type type)
    {
        return AttributeHelper.GetAttributes<GenericsFactoryProductAttribute>(type).Select(attr => attr?.Name ?? type.Name);
    }

    public GenericsFactory()
    {
        _productsTypes = new ConcurrentDictionary<string, Type>();
    }

    public void Register<TD>() where TD : T
    {
        Register(GetProductNameByCustomAttribute(typeof(TD)), typeof(TD));
    }

    /// <summary>
    /// Unlike Register&lt;TD&gt;, this overload doesn't check that type derives from T. A wrong
    /// type surfaces as an InvalidCastException in Produce.
    /// </summary>
    public void Register(string name, Type type)
    {
        if (string.IsNullOrEmpty(name) || _productsTypes.ContainsKey(name)) return;
        _productsTypes.Add(name, type);
    }

    public void RegisterAllInAssembly(Assembly assembly)
    {
        foreach (var t in AssemblyReflectionHelper.GetTypes<T>(assembly).Where(t => !t.IsAbstract && !t.IsInterface))
            Register(GetProductNameByCustomAttribute(t), t);
    }

    public T Produce(string productName, object[] productParams)
    {
        if (string.IsNullOrEmpty(productName)) return default;
        if (!_productsTypes.TryGetValue(productName, out var productType)) return default;
        // Null or empty arguments use the parameterless constructor. Otherwise Activator picks a
        // constructor that matches the argument types, and throws MissingMethodException if none
        // fits.
        return productParams == null || productParams.Length == 0
            ? (T)Activator.CreateInstance(productType)
            : (T)Activator.CreateInstance(productType, productParams);
    }

    public bool TryGetProductType(string productName, out Type type)
    {
        return _productsTypes.TryGetValue(productName, out type);
    }

    public int Count => _productsTypes.Count;

    public void RegisterAllInAssemblyMultipleAliases(Assembly assembly)
    {
        foreach (var t in AssemblyReflectionHelper.GetTypes<T>(assembly).Where(t => !t.IsAbstract && !t.IsInterface))
            foreach (var name in GetProductNameByCustomAttributes(t))
                Register(name, t);
    }
}
