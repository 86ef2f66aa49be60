/*
 * Progress state of a navigation entry: Worked, Working or UnWork.
 */
namespace PMSPlatFrameWork.ui
{
    public enum NavState
    {
        Worked,
        Working,
        UnWork
    }
};
