/*
 * Base user control for a view page. It carries the page's position, token, reference id, display
 * text and description, plus full-screen and active flags for whatever hosts it.
 */
using System.Windows.Controls;

namespace PMSPlatFrameWork.ui.defaultview
{
    public class EasyViewPart : UserControl, IEasyViewPart
    {
        #region 属性

        /// <summary>
        /// 页面编号
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 令牌字串
        /// </summary>
        public string ViewToken { get; set; }

        /// <summary>
        /// 页面Id
        /// </summary>
        public string ViewRef { get; set; }

        /// <summary>
        /// 页面名称
        /// </summary>
        public string ViewText { get; set; }

        /// <summary>
        /// 页面详解
        /// </summary>
        public string ViewDesc { get; set; }

        #endregion

        #region method

        /// <summary>
        /// Returns Index through the IEasyViewPart method, so setting Index changes the position a
        /// host sees for this page.
        /// </summary>
        public int GetViewPartIndex()
        {
            return Index;
        }

        public bool FullScreen { get; set; }

        public bool Active { get; set; }


        /// <summary>
        /// 更新视图信息
        /// </summary>
        public void UpdateViewPart()
        {
        }

        #endregion
    }
}
