/*
 * Two bounds; InInterval treats a null end point as unbounded on that side.
 */
using System;

namespace PMSExtensions.Math;

public sealed class Interval<T> where T : IComparable<T>
{
    public EndPoint<T> LeftEndPoint { get; set; }

    public EndPoint<T> RightEndPoint { get; set; }
}
