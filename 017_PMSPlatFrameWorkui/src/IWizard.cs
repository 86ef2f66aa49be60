/*
 * Contract for a step-by-step wizard whose views are added with token, text, refer and
 * description. Callers step through them with MoveNext and MovePre, which report success as bool,
 * read the view in focus through Current, and finally run the wizard with Execute.
 */
using System;

namespace PMSPlatFrameWork.ui
{
    public interface IWizard
    {
        /// <summary>
        /// 添加向导视图
        /// </summary>
        void AddWizardView(String token, String text, String refer, String desc, IWizardView wizardView);

        /// <summary>
        /// 移除向导视图
        /// </summary>
        void RemoveWizardView(String refer);        

        /// <summary>
        /// 当前向导视图
        /// </summary>
        IWizardView Current();

        /// <summary>
        /// 移动到下一个向导视图
        /// </summary>
        bool MoveNext();

        /// <summary>
        /// 移动到前一个向导视图
        /// </summary>
        bool MovePre();
        
        /// <summary>
        /// 执行向导
        /// </summary>
        bool Execute();
    }
}
