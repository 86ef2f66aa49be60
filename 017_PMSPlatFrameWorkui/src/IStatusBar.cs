/*
 * Contract for the workbench status bar, which is shown or hidden through Show and whose panel
 * text is set by token.
 */
using System;

namespace PMSPlatFrameWork.ui
{
    /// <summary>
    /// 状态栏接口
    /// </summary>
    public interface IStatusBar
    {
        /// <summary>
        /// Token of the status bar as a whole, distinct from the per-panel tokens passed to
        /// SetPanelText.
        /// </summary>
        String Token
        {
            get;
            set;
        }

        /// <summary>
        /// 显示或者隐藏状态栏
        /// </summary>
        bool Show
        { 
            get; 
            set; 
        }

        /// <summary>
        /// 设置指定标签的值
        /// </summary>
        /// <param name="token">状态栏上的令牌</param>
        void SetPanelText(String token, String value);
    }
}
