/*
 * A log4net appender that requires a layout and discards every event.
 */
using log4net.Appender;
using log4net.Core;

namespace quavaria
{
    public class CustomAppender : AppenderSkeleton
    {
        protected override void Append(LoggingEvent loggingEvent) { }
        protected override bool RequiresLayout { get { return true; } }
    }
}
