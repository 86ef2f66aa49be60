using System.Windows.Media;

namespace PMSPlatFrameWork.ui.defaultview
{
    /// <summary>
    /// Wizard dialog; pages are placed in WizardMain.
    /// </summary>
    public partial class WizardView
    {
        public WizardView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Re-reads the step text after a move and shows it in the highlight colour.
        /// </summary>
        public void LblStepsColor()
        {
            Steps.GetBindingExpression(System.Windows.Controls.TextBlock.TextProperty)?.UpdateTarget();
            Steps.Foreground = Brushes.SteelBlue;
        }
    }
}
