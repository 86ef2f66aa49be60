/*
 * One bound of an interval: its value, and whether the bound itself lies inside the interval.
 */
using System;

namespace PMSExtensions.Math;

public class EndPoint<T> where T : IComparable<T>
{
    public T Value { get; set; }

    public bool IsInclude { get; set; }
}
