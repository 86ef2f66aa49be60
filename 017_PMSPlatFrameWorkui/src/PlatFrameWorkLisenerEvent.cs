/*
 * Lifecycle event codes one to six: installing, installed, starting, started, stopping, stopped; seven and eight: plug-in application and its configuration.
 */
namespace PMSPlatFrameWork.ui
{
    public enum PlatFrameWorkLisenerEvent
    {
        INSTALLING = 1,
        INSTALLED = 2,
        STARTING = 3,
        STARTED = 4,
        STOPPING = 5,
        STOPPED = 6,
        PLUGIN_APPLICATION = 7,
        PLUGIN_APPLICATION_CONFIGURATION = 8
    };
}
