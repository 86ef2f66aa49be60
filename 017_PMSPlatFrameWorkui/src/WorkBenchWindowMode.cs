/*
 * Internal choice between showing windows inside the main panel or as pop-ups.
 */
namespace PMSPlatFrameWork.ui
{
    enum WorkBenchWindowMode
    {
        WmMdi = 0, //MDI窗口模式： 在主面板中显示前面窗口
        WmSdi = 1,  //SDI窗口模式：在窗口还是保持弹出模式
    }
}
