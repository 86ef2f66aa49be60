/*
 * Contract for the set of workbench windows that belong to one workbench. Windows are added,
 * removed and activated here, counted and read by index, and the active one is returned, while
 * InitWorkBench ties the set to its workbench, which WorkBench then reads back.
 */
namespace PMSPlatFrameWork.ui
{
    public interface IWorkBenchWindows
    {
        /// <summary>
        /// 返回工作台窗口数量
        /// </summary>
        int GetWorkBenchWindowCount();

        /// <summary>
        /// 返回活动工作台窗口
        /// </summary>
        IWorkBenchWindow GetActiveWorkBenchWindow();

        /// <summary>
        /// 返回工作台窗口
        /// </summary>
        IWorkBenchWindow GetWorkBenchWindow(int index);

        /// <summary>
        /// 初始化工作台
        /// </summary>
        void InitWorkBench(IWorkBench workBench);

        /// <summary>
        /// 返回工作台
        /// </summary>
        IWorkBench WorkBench
        {
            // WorkBench is read-only here, so the workbench is set only through InitWorkBench,
            // which has to be called first.
            get;
        }

        /// <summary>
        /// 添加工作台窗口
        /// </summary>
        void AddWorkBenchWindow(IWorkBenchWindow workBenchWindow);

        /// <summary>
        /// 删除工作台窗口
        /// </summary>
        void RemoveWorkBenchWindow(IWorkBenchWindow workBenchWindow);

        /// <summary>
        /// 激活工作台窗口
        /// </summary>
        void ActiveWorkBenchWindow(IWorkBenchWindow workBenchWindow);

        /// <summary>
        /// 是否显示头
        /// </summary>
        bool ShowHeader
        {
            get;
            set;
        }
    }
}
