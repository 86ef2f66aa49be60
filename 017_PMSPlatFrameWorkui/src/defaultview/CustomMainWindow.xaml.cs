/*
 * Empty main window shell; the constructor only loads the matching XAML, which defines no content.
 */
using System.Windows;

namespace PMSPlatFrameWork.ui.defaultview
{
    /// <summary>
    /// CustomMainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CustomMainWindow : Window
    {
        #region Constructors

        public CustomMainWindow()
        {
            InitializeComponent();
        }

        #endregion

        
    }
}
