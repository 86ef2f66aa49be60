/*
 * Adds Trace and Verbose logging to log4net's ILog by passing the level straight to the underlying
 * ILogger. Each level has an overload with an exception and one without.
 */
using System;
using System.Reflection;
using log4net;
using log4net.Core;

namespace PMSExtensions.Log;

public static class Log4NetExtension
{
    private static void Log(this ILog log, Level logLevel, string message, Exception exception)
    {
        // This class's type is passed as the stack boundary, so log4net reports the code that
        // called Trace or Verbose as the caller rather than these helpers.
        log.Logger.Log(MethodBase.GetCurrentMethod()?.DeclaringType, logLevel, message, exception);
    }

    public static void Trace(this ILog log, string message, Exception exception)
    {
        Log(log, Level.Trace, message, exception);
    }

    public static void Trace(this ILog log, string message)
    {
        Trace(log, message, null);
    }

    public static void Verbose(this ILog log, string message, Exception exception)
    {
        Log(log, Level.Verbose, message, exception);
    }

    public static void Verbose(this ILog log, string message)
    {
        Verbose(log, message, null);
    }
}
