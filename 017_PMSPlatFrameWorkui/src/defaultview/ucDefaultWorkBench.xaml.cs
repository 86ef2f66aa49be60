namespace PMSPlatFrameWork.ui.defaultview
{
    /// <summary>
    /// Layout of the workbench window: RowToolBar, RowMain, RowStatus.
    /// </summary>
    public partial class ucDefaultWorkBench
    {
        public ucDefaultWorkBench()
        {
            InitializeComponent();
        }
    }
}
