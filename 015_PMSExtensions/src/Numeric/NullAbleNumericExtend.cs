/*
 * Gives nullable int, long, double, short and decimal a Val() method. It returns the held value,
 * or zero when there is none, through one generic helper that substitutes a default for null.
 */
namespace PMSExtensions.Numeric;

public static class NullAbleNumericExtend
{
    private static T GetValueDealNull<T>(T? source, T defaultValue) where T : struct
    {
        return source ?? defaultValue;
    }

    public static int Val(this int? source)
    {
        return GetValueDealNull(source, default);
    }

    public static long Val(this long? source)
    {
        return GetValueDealNull(source, default);
    }


    public static double Val(this double? source)
    {
        return GetValueDealNull(source, default);
    }

    public static short Val(this short? source)
    {
        return GetValueDealNull(source, default);
    }


    public static decimal Val(this decimal? source)
    {
        return GetValueDealNull(source, default);
    }
}
