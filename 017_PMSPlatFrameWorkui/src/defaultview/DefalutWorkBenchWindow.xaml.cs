namespace PMSPlatFrameWork.ui.defaultview
{
    /// <summary>
    /// 基础框架默认工作台
    /// </summary>
    public class DefalutWorkBenchWindow : WorkBenchWindow
    {
       
    }
}
