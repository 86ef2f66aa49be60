/*
 * Base listener whose virtual Notifyed does nothing unless a subclass overrides it.
 */
namespace PMSPlatFrameWork.ui
{
    public class PlatFrameWorkLisener
    {
        public virtual void Notifyed(PlatFrameWorkLisenerEvent platFrameWorkLisenerEvent)
        {
        }
    }
}
