/*
 * Contract for the main workbench, which owns the status bar, the command bar and a WPF
 * UserControl as main content. It exposes its open workbench windows singly, by count and index,
 * or as a collection, and it can be shut down.
 */
using System.Windows.Controls;

namespace PMSPlatFrameWork.ui
{
    /// <summary>
    /// The collection from GetWorkBenchWindws also supports adding, removing and activating
    /// windows.
    /// </summary>
    public interface IWorkBench
    {
        /// <summary>
        /// 工作台的状态栏
        /// </summary>
        IStatusBar StatusBar { get; set; }

        /// <summary>
        /// 工作台的命令条
        /// </summary>
        ICommandBarPMS CommandBar { get; set; }

        /// <summary>
        /// 返回工作台的主内容
        /// </summary>
        UserControl MainContent { get; set; }

        /// <summary>
        /// 返回处于活动的工作台窗口
        /// </summary>
        IWorkBenchWindow GetActiveWorkBenchWindow();

        /// <summary>
        /// 返回打开的工作台窗口的数目
        /// </summary>
        int GetWorkBenchWindowCount();

        /// <summary>
        /// 返回指定的工作台窗口
        /// </summary>
        IWorkBenchWindow GetWorkBenchWindow(int index);

        /// <summary>
        /// 返回工作台窗口集合
        /// </summary>
        IWorkBenchWindows GetWorkBenchWindws();

        /// <summary>
        /// 关闭工作台
        /// </summary>
        void ShutDown();
    }
}
