/*
 * Runs a modal step-by-step dialog over an ordered set of wizard pages held in Composite.
 * AddWizardView registers each page and extends the "A -> B" step text. Execute then resets the
 * position and shows the dialog. The back and next commands move a zero-based index, and every
 * move runs UpdateWizard. UpdateWizard sets button visibility and captions, activates the page at
 * that index and asks the window to recolour the step text. On the last page, next closes the
 * dialog with true once that page's Check passes, and cancel closes it with false.
 */
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using PMSPlatFrameWork.ui.defaultview;

namespace PMSPlatFrameWork.ui.viewmodel
{
    public class WizardViewModel : ViewModelBase
    {
        /// <summary>
        /// Zero-based index of the shown page; it is -1 after Execute's reset until MoveNext runs,
        /// and stays -1 when there are no pages.
        /// </summary>
        private int FCurrent { get; set; }

        public string LblSteps { get; set; }

        private WizardView Window { get; }

        private Visibility _backVisibility = Visibility.Visible;
        private Visibility _nextVisibility = Visibility.Visible;
        private Visibility _cancelVisibility= Visibility.Visible;
        private string _lbTitle = "";
        private string _title = "";
        private string _backName = "上一步(&P)";
        private string _nextName = "下一步";
        private string _cancelName = "取消";


        public WizardViewModel(object view)
        {
            // Any other view type leaves Window null, and then Execute returns false without
            // showing anything.
            Window = view as WizardView;
            FCurrent = 0;
        }
       

        /// <summary>
        /// Must be assigned before pages are added or Execute runs, because every step method reads
        /// it without a null check.
        /// </summary>
        public IViewPartComposit Composite { get; set; }

        #region ICommand

        public ICommand BackCommand
        {
            get { return DelegateCommandFactory.Create(OnBackCommand); }
        }

        public ICommand NextCommand
        {
            get { return DelegateCommandFactory.Create(OnNextCommand); }
        }

        public ICommand CancelCommand
        {
            get { return DelegateCommandFactory.Create(OnCancelCommand); }
        }

        #region BackCommand

        private void OnBackCommand()
        {
            MovePre();
        }

        #endregion

        #region NextCommand

        private void OnNextCommand()
        {
            // Moving forward needs the active page to be an IWizardView whose Check accepts its
            // input, so each page validates before it is left.
            IWizardView wizardView = Composite.GetActiveViewPart() as IWizardView;

            if (wizardView == null)
                return;

            if (!wizardView.Check())
                return;

            // On the last page, next means finish: with three pages, FCurrent 2 equals 3 - 1, so
            // the dialog closes with true.
            if (FCurrent == (Composite.GetViewPartCount() - 1))
            {
                Window.DialogResult = true;
                Window?.Close();
                return;
            }

            MoveNext();
        }

        #endregion

        #region CancelCommand

        private void OnCancelCommand()
        {
            Window.DialogResult = false;
            Window?.Close();
        }

        #endregion

        #endregion

        public Visibility BackVisibility
        {
            get { return _backVisibility; }
            set
            {
                _backVisibility = value;
                RaisePropertiesChanged("BackVisibility");
            }
        }

        public Visibility NextVisibility
        {
            get { return _nextVisibility; }
            set
            {
                _nextVisibility = value;
                RaisePropertiesChanged("NextVisibility");
            }
        }

        public Visibility CancelVisibility
        {
            get { return _cancelVisibility; }
            set
            {
                _cancelVisibility = value;
                RaisePropertiesChanged("CancelVisibility");
            }
        }

        public string LblTitle
        {
            get { return _lbTitle; }
            set
            {
                _lbTitle = value;
                RaisePropertiesChanged("LblTitle");
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertiesChanged("Title");
            }
        }

        public string BackName
        {
            get { return _backName; }
            set
            {
                _backName = value;
                RaisePropertiesChanged("BackName");
            }
        }

        public string NextName
        {
            get { return _nextName; }
            set
            {
                _nextName = value;
                RaisePropertiesChanged("NextName");
            }
        }

        public string CancelName
        {
            get { return _cancelName; }
            set
            {
                _cancelName = value;
                RaisePropertiesChanged("CancelName");
            }
        }


        public void AddWizardView(string token, string text, string refer, string desc, IWizardView wizardView)
        {
            // The page is registered before UpdateWizard runs, so the page count and the page at
            // FCurrent already include it.
            Composite.AddViewPart(token, text, refer, desc, wizardView);
            AddStepLabel(text);
            UpdateWizard();
        }

        private void AddStepLabel(string text)
        {
            // Steps are joined with arrows: adding "A" and then "B" gives "A -> B".
            LblSteps = string.IsNullOrWhiteSpace(LblSteps) ? text : LblSteps + " -> " + text;
        }

        public void RemoveWizardView(string refer)
        {
            // The label is rebuilt from the remaining pages because the removed text could sit
            // anywhere in the chain. The index follows the shown page, or is clamped if it was removed.
            var active = Composite.GetActiveViewPart();
            Composite.RemoveViewPart(refer);
            for (int i = 0; i < Composite.GetViewPartCount(); i++)
                if (ReferenceEquals(Composite.GetViewPart(i), active))
                    FCurrent = i;
            if (FCurrent > Composite.GetViewPartCount() - 1)
                FCurrent = Composite.GetViewPartCount() - 1;
            UpdateWizardLabel();
            UpdateWizard();
        }

        private void UpdateWizardLabel()
        {
            LblSteps = "";

            for (int i = 0; i < Composite.GetViewPartCount(); i++)
                LblSteps = string.IsNullOrWhiteSpace(LblSteps)
                    ? Composite.GetViewPart(i).ViewText
                    : LblSteps + " -> " + Composite.GetViewPart(i).ViewText;
        }

        public IWizardView Current()
        {
            return Composite.GetActiveViewPart() as IWizardView;
        }

        #region 向前，向后

        public bool MoveNext()
        {
            // Returns false without moving on the last page; with zero pages, count - 1 is -1, so
            // after Execute's reset the index stays at -1.
            if (FCurrent == (Composite.GetViewPartCount() - 1))
                return false;

            ++FCurrent;

            UpdateWizard();

            return true;
        }

        public bool MovePre()
        {
            // Refuses to move back from the first page and also from the reset state -1.
            if ((FCurrent == 0) || (FCurrent == -1))
                return false;

            --FCurrent;

            UpdateWizard();

            return true;
        }

        #endregion

        private void UpdateWizard()
        {
            // A single page is both first and last, so the back button is hidden and next shows
            // the finish caption.
            if (Composite.GetViewPartCount() == 1)
            {
                BackVisibility = Visibility.Collapsed;
                NextName = "确定";
            }
            else
            {
                if (FCurrent == 0)
                {
                    BackVisibility = Visibility.Collapsed;
                    NextName = "下一步";
                }
                else if (FCurrent == (Composite.GetViewPartCount() - 1))
                {
                    BackVisibility = Visibility.Visible;
                    NextName = "确定";
                }
                else
                {
                    BackVisibility = Visibility.Visible;
                    NextVisibility = Visibility.Visible;
                    NextName = "下一步";
                }
            }

            Composite.ActiveViewPart(FCurrent);
            Window?.LblStepsColor();
        }

        public bool Execute()
        {
            // Setting -1 and then calling MoveNext lands on page 0 and runs UpdateWizard, so every
            // run starts at the first page even after earlier navigation.
            FCurrent = -1;
            MoveNext();

            var result =Window?.ShowDialog();
            // Closing the dialog any way other than the finish path, or never showing it, gives
            // false.
            return result.HasValue && result.Value;
        }
    }
}
