/*
 * Code-behind for the toolbar control. It creates its own view model as DataContext and forwards
 * ButtonCommandActions assignments to SetToolbar and UpdateStatus calls to Update. Each support
 * button on the right is collapsed at construction when its appSettings key is missing or empty.
 * Visible ones launch their configured target through Process.Start. The chat-support button
 * instead splits semicolon lists into the static QQCodeList slots and opens a modal QQhelp dialog.
 */
using System.Configuration;
using System.Diagnostics;
using System.Windows;
using DevExpress.Xpf.Bars;
using System.Windows.Controls;
using PMSPlatFrameWork.ui.defaultview;

namespace PMSPlatFrameWork.ui
{
    /// <summary>
    /// Interaction logic for ToolBarCommandView.xaml
    /// </summary>
    public partial class ToolBarCommandView : ICommandBarPMS
    {
        private ToolBarCommandViewModel toolBarCommandViewModel;
        public ToolBarCommandView()
        {
            InitializeComponent();
            // Must be created before ButtonCommandActions is set, because that setter calls into
            // it.
            toolBarCommandViewModel = new ToolBarCommandViewModel();
            DataContext = toolBarCommandViewModel;
            // Settings are read once here, so changing them later does not show or hide a button.
            // The click handler reads QQCodeList.QqCode, not this setting.
            if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["QQCode"]))
            {
                QQHelperBtn.Visibility = Visibility.Collapsed;
            }

            if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["Help"]))
            {
                HelperBtn.Visibility = Visibility.Collapsed;
            }

            if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["WebLink"]))
            {
                door.Visibility = Visibility.Collapsed;
            }
            if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["LockHelp"]))
            {
                lockbtn.Visibility = Visibility.Collapsed;
            }
        }

        private ToolBarListAndCommands _buttoncommandActions;

        /// <summary>
        /// Hidden reads as false, and false always writes Collapsed, so the control gives up its
        /// layout space.
        /// </summary>
        public bool Show
        {
            get { return Visibility == Visibility.Visible; }

            set
            {
                if (value)
                {
                    Visibility = Visibility.Visible;
                }
                else
                {
                    Visibility = Visibility.Collapsed;
                }
            }
        }

        public ToolBarListAndCommands ButtonCommandActions
        {
            get { return _buttoncommandActions; }
            set
            {
                // Every assignment calls SetToolbar again, which adds groups to the existing Bars
                // collection.
                _buttoncommandActions = value;
                toolBarCommandViewModel.SetToolbar(_buttoncommandActions);
            }
        }

        /// <summary>
        /// Re-evaluates each button's update handler; the Bars broadcast that follows also
        /// refreshes menu enablement.
        /// </summary>
        public void UpdateStatus()
        {
            toolBarCommandViewModel.Update();
        }

        private void BarItem_OnItemClick(object sender, ItemClickEventArgs e)
        {
            
        }

        /// <summary>
        /// 网门
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonWebOpenBase_OnClick(object sender, RoutedEventArgs e)
        {
            // Process.Start with a bare string uses shell execution on .NET Framework, so a URL
            // opens in the default browser.
            Process.Start(ConfigurationManager.AppSettings["WebLink"]);
        }
        /// <summary>
        /// 帮助
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start(ConfigurationManager.AppSettings["Help"]);
        }
        /// <summary>
        /// QQ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QQhelp_OnClick(object sender, RoutedEventArgs e)
        {
            // A null or empty value shows a message and stops before the dialog opens.
            if (string.IsNullOrEmpty(QQCodeList.QqCode))
            {
                MessageBox.Show("未配置客服QQ!");
                return;
            }
            // For example, "111;222" gives QqCode1 = "111" and QqCode2 = "222". A fourth entry or
            // more is ignored. Slots that are not assigned here keep whatever the static class
            // held before.
            var code = QQCodeList.QqCode.Split(';');
            if (code.Length == 0)
            {
                return;
            }
            switch (code.Length)
            {
                case 1:
                    QQCodeList.QqCode1 = code[0];
                    break;
                case 2:
                    QQCodeList.QqCode1 = code[0];
                    QQCodeList.QqCode2 = code[1];
                    break;
                default:
                    QQCodeList.QqCode1 = code[0];
                    QQCodeList.QqCode2 = code[1];
                    QQCodeList.QqCode3 = code[2];
                    break;
            }
            // Phone numbers are parsed the same way, but only when Tel is set. Otherwise Tel1 to
            // Tel3 keep their earlier values.
            if (!string.IsNullOrEmpty(QQCodeList.Tel))
            {
                var tel = QQCodeList.Tel.Split(';');
                if (tel.Length == 0)
                {
                    return;
                }
                switch (tel.Length)
                {
                    case 1:
                        QQCodeList.Tel1 = tel[0];
                        break;
                    case 2:
                        QQCodeList.Tel1 = tel[0];
                        QQCodeList.Tel2 = tel[1];
                        break;
                    default:
                        QQCodeList.Tel1 = tel[0];
                        QQCodeList.Tel2 = tel[1];
                        QQCodeList.Tel3 = tel[2];
                        break;
                }
            }
            // Owning the dialog keeps it above the host window. ShowDialog blocks until the dialog
            // closes.
            var w = new QQhelp
            {
                Owner = Window.GetWindow(this)
            };
            w.ShowDialog();
        }
        private void Lock_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start(ConfigurationManager.AppSettings["LockHelp"]);
        }
    }
}
