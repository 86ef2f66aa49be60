/*
 * A single workbench window, linked to its workbench through InitWorkBench and GetWorkBench, with
 * an active flag and an update call.
 */
namespace PMSPlatFrameWork.ui
{
    public interface IWorkBenchWindow
    {
        void UpdateWorkBenchWindow();

        bool WorkBenchWindowActive
        {
            get;
            set;
        }

        /// <summary>
        /// 初始化工作台
        /// </summary>
        void InitWorkBench(IWorkBench workBench);

        /// <summary>
        /// 返回工作台
        /// </summary>
        IWorkBench GetWorkBench();
    }
}
