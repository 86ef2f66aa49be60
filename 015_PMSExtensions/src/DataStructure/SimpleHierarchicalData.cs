/*
 * A tree node that holds a fixed value and a mutable list of child nodes, which is empty at
 * construction.
 */
using System.Collections.Generic;

namespace PMSExtensions.DataStructure;

public class SimpleHierarchicalData<T>
{
    public T Data { get; }

    public List<SimpleHierarchicalData<T>> Children { get; }

    public SimpleHierarchicalData(T data)
    {
        Data = data;
        Children = new List<SimpleHierarchicalData<T>>();
    }
}
