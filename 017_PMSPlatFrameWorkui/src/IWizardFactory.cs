/*
 * Creates wizards from a label and an optional size, where width and height default to zero, and
 * destroys them.
 */
using System;

namespace PMSPlatFrameWork.ui
{
    public interface IWizardFactory
    {
        /// <summary>
        /// 创建向导
        /// </summary>
        IWizard CreateWizard(String lable, int width=0, int height=0);

        /// <summary>
        /// 销毁向导
        /// </summary>
        void DestroyWizard(IWizard wizard);
    }
}
