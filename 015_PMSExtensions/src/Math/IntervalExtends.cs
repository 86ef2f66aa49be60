/*
 * Parses text such as "[1,5)" into an Interval<T> and tests values against it. ParseToInterval
 * splits the text at the delimiter into exactly two parts, and ParseToEndPoint reads each part. A
 * square bracket marks an inclusive bound and a parenthesis an exclusive one. The rest, stripped
 * of brackets and spaces, goes through the caller's converter. A part that holds only markers,
 * such as "(" in "(,5]", becomes a null end point, meaning unbounded. Any other unreadable part
 * makes the whole parse return null.
 */
using System;
using System.Text.RegularExpressions;

namespace PMSExtensions.Math;

public static class IntervalExtends
{
    private static bool SplitEndPoint
        (string expression, string delimiter, out string leftEndPoint, out string rightEndPoint)
    {
        leftEndPoint = rightEndPoint = string.Empty;
        if (string.IsNullOrEmpty(expression) || string.IsNullOrEmpty(delimiter)) return false;
        // The delimiter is escaped so it matches literally. A value that contains it, such as a
        // decimal comma, yields more than two parts and fails.
        var endPoints = Regex.Split(expression, Regex.Escape(delimiter));
        if (endPoints.Length != 2) return false;
        leftEndPoint = endPoints[0];
        rightEndPoint = endPoints[1];
        return !string.IsNullOrEmpty(leftEndPoint) && !string.IsNullOrEmpty(rightEndPoint);
    }

    private static readonly string LeftParentheses = "(";
    private static readonly string RightParentheses = ")";
    private static readonly string LeftBracket = "[";
    private static readonly string RightBracket = "]";

    private static bool IsEndPointExpression(string expression, out bool isInclude)
    {
        isInclude = false;
        // A bracket at either end wins, so "(1]" counts as inclusive. A part with no marker, such
        // as "1" in "1,5", isn't an end point, so plain pairs don't parse. A leading space also
        // hides a start marker.
        if (expression.StartsWith(LeftBracket) || expression.EndsWith(RightBracket))
        {
            isInclude = true;
            return true;
        }

        return expression.StartsWith(LeftParentheses) || expression.EndsWith(RightParentheses);
    }

    private static bool GetEndPointValue<T>(string expression, Converter<string, T> converter, out T value)
    {
        value = default;
        var replaceString = expression.Replace(LeftBracket, string.Empty).Replace(LeftParentheses, string.Empty)
            .Replace(RightBracket, string.Empty).Replace(RightParentheses, string.Empty).Replace(" ", string.Empty);
        if (string.IsNullOrEmpty(replaceString)) return false;
        try
        {
            value = converter.Invoke(replaceString);
            return true;
        }
        catch
        {
            // Converter exceptions are swallowed and reported as an unreadable end point.
            return false;
        }
    }

    public static EndPoint<T> ParseToEndPoint<T>(this string expression, Converter<string, T> converter)
        where T : IComparable<T>
    {
        if (!IsEndPointExpression(expression, out var isInclude)) return null;
        if (!GetEndPointValue(expression, converter, out var value)) return null;
        return new EndPoint<T> { Value = value, IsInclude = isInclude };
    }

    public static Interval<T> ParseToInterval<T>
        (this string expression, Converter<string, T> converter, string delimiter = ",")
        where T : IComparable<T>
    {
        if (converter == null) return null;
        if (!SplitEndPoint(expression, delimiter, out var leftEndPoint, out var rightEndPoint)) return null;
        var left = ParseToEndPoint(leftEndPoint, converter);
        // For "[1,5)", the left part "[1" gives the value 1, inclusive, and the right part "5)"
        // gives 5, exclusive.
        if (left == null && !IsUnboundedEndPoint(leftEndPoint)) return null;
        var right = ParseToEndPoint(rightEndPoint, converter);
        if (right == null && !IsUnboundedEndPoint(rightEndPoint)) return null;
        return new Interval<T> { LeftEndPoint = left, RightEndPoint = right };
    }

    private static bool IsUnboundedEndPoint(string expression)
    {
        return IsEndPointExpression(expression, out _) && expression.Trim(' ', '(', ')', '[', ']').Length == 0;
    }

    private static bool InLeftEndPoint<T>(EndPoint<T> leftEndPoint, T value) where T : IComparable<T>
    {
        if (value == null) return false;
        // A null bound, or a bound whose value is null, admits every value on this side. On a tie
        // IsInclude decides, so with "[1,5)" the value 1 is inside and 5 is not.
        if (leftEndPoint == null || leftEndPoint.Value == null) return true;
        var result = value.CompareTo(leftEndPoint.Value);
        if (result > 0) return true;
        if (result < 0) return false;
        return leftEndPoint.IsInclude;
    }

    private static bool InRightEndPoint<T>(EndPoint<T> rightEndPoint, T value) where T : IComparable<T>
    {
        if (value == null) return false;
        if (rightEndPoint == null || rightEndPoint.Value == null) return true;
        var result = value.CompareTo(rightEndPoint.Value);
        if (result > 0) return false;
        if (result < 0) return true;
        return rightEndPoint.IsInclude;
    }

    public static bool InInterval<T>(this T value, Interval<T> interval) where T : IComparable<T>
    {
        if (interval == null) return false;
        return InLeftEndPoint(interval.LeftEndPoint, value) && InRightEndPoint(interval.RightEndPoint, value);
    }
}
