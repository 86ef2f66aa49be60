namespace PMSPlatFrameWork.ui.defaultview
{
    /// <summary>
    /// Support-contact dialog opened from the toolbar.
    /// </summary>
    public partial class QQhelp
    {
        public QQhelp()
        {
            InitializeComponent();
        }
    }
}
