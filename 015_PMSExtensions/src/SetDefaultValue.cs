/*
 * Declares a delegate type that takes a reflected field and an object, and returns nothing.
 */
using System.Reflection;

namespace PMSExtensions;

public delegate void SetDefaultValue(FieldInfo fieldInfo, object obj);
