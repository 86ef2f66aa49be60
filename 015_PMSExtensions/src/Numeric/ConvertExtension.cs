/*
 * Converts a double to decimal; NaN, infinities and values beyond decimal's range throw
 * OverflowException.
 */
using System;

namespace PMSExtensions.Numeric;

public static class ConvertExtension
{
    public static decimal ToDecimal(this double source)
    {
        return Convert.ToDecimal(source);
    }
}
