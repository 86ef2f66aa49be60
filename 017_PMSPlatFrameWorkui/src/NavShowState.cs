/*
 * Visual state of a navigation entry: normal, selected or hovered.
 */
namespace PMSPlatFrameWork.ui
{
    public enum NavShowState
    {
        Normal,
        Selected,
        Hover
    }
};
