/*
 * Listens on the default DevExpress messenger for DefaultStatusBarClass messages and writes the
 * region, company and evaluation-method labels from them. It also hands support contact details to
 * QQCodeList. The company label is hidden at construction unless the ShowCompany app setting is
 * exactly "1".
 */
using System;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm;

namespace PMSPlatFrameWork.ui.defaultview
{
    /// <summary>
    /// 默认的底部状域的信息
    /// 继承UserControl 实现IStatusBar的统一接口
    /// </summary>
    public partial class DefaultStatusBar : UserControl,IStatusBar
    {
        public DefaultStatusBar()
        {
            InitializeComponent();
            // Registered against this instance, so every DefaultStatusBarClass sent through the
            // default messenger updates this control.
            Messenger.Default.Register<DefaultStatusBarClass>(this, OnSendDefaultStatus);
            if(string.IsNullOrEmpty(ConfigurationManager.AppSettings["ShowCompany"])||(!ConfigurationManager.AppSettings["ShowCompany"].Equals("1")))
            {
                this.Company.Visibility = Visibility.Collapsed;
            }
        }
        
        private void OnSendDefaultStatus(DefaultStatusBarClass defaultStatus)
        {
            // Each field is applied only when it is non-empty, so a message carrying only Area
            // keeps the earlier company and method text.
            if(!string.IsNullOrEmpty(defaultStatus.Area))
            {
                this.AreaName.Content = "地区：" + defaultStatus.Area;
            }
            if (!string.IsNullOrEmpty(defaultStatus.Company))
            {
                this.Company.Content = "公司：" + defaultStatus.Company;
            }
            if (!string.IsNullOrEmpty(defaultStatus.EvaluationMethod))
            {
                this.Eva.Content = "评标办法：" + defaultStatus.EvaluationMethod;
            }
            if(!string.IsNullOrEmpty(defaultStatus.Qqcode))
            {
                // Tel is copied only with a non-empty Qqcode, so a message with a phone number but
                // no code leaves QQCodeList unchanged.
                QQCodeList.QqCode = defaultStatus.Qqcode;
                QQCodeList.Tel = defaultStatus.Tel;
            }
        }
       
        #region IStatusBar 成员

        public string Token
        {
            get
            {
                // The token is fixed, and the setter discards any assignment.
                return "def_statusbar";
            }
            set
            {

            }
        }

        public bool Show
        {
            get
            {
                // Hidden and Collapsed both read as false. Setting false uses Collapsed, so the
                // bar gives up its layout space.
                return this.Visibility == System.Windows.Visibility.Visible ? true : false;
            }
            set
            {
                if (value)
                {
                    this.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        public void SetPanelText(string token, string value)
        {
        }

        #endregion
    }
}
