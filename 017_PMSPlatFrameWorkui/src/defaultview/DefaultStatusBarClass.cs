/*
 * Message payload for the default status bar, where empty fields leave its labels unchanged.
 */
using System.Windows;


namespace PMSPlatFrameWork.ui.defaultview
{
    public class DefaultStatusBarClass
    {
        public string Area { get; set; }
        public string Company { get; set; }
        public string EvaluationMethod { get; set; }
        public string Qqcode { get; set; }
        public string Tel { get; set; }
    }
}
