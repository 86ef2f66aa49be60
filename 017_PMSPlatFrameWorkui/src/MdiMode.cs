/*
 * Internal choice between system-style and tab-style multi-document display.
 */
namespace PMSPlatFrameWork.ui
{
    enum MdiMode
    {
        MmSystem = 0, //系统模式
        MmTab = 1, //TAB模式
    };
}
