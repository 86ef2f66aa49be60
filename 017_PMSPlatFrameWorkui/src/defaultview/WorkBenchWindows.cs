/*
 * Adapts workbench windows to the tab composite: windows that are also view parts are added,
 * removed and activated as tabs, and all others are ignored. InitWorkBench must run first because
 * it creates the composite inside the workbench's main content, and every other member
 * dereferences that composite.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Bars;

namespace PMSPlatFrameWork.ui.defaultview
{
    public class WorkBenchWindows : IWorkBenchWindows
    {
        public void AddWorkBenchWindow(IWorkBenchWindow workBenchWindow)
        {

            var viewPart = workBenchWindow as IEasyViewPart;
            if (viewPart != null)
            {
                // The part's own values are passed back, so AddViewPart re-stamps them unchanged,
                // and an already present token and reference make this a no-op.
                Composite.AddViewPart(viewPart.ViewToken,viewPart.ViewText,viewPart.ViewRef,viewPart.ViewDesc,viewPart);

            }
        }

        public void RemoveWorkBenchWindow(IWorkBenchWindow workBenchWindow)
        {
            var viewPart = workBenchWindow as IEasyViewPart;
            if (viewPart != null)
            {
                Composite.RemoveViewPart(viewPart);

            }
        }

        public void ActiveWorkBenchWindow(IWorkBenchWindow workBenchWindow)
        {
            // A window that is not a view part casts to null, which ActiveViewPart ignores.
            Composite.ActiveViewPart(workBenchWindow as IEasyViewPart);
        }

        public IWorkBench WorkBench { get; set; }

        private IViewPartComposit Composite { get; set; }

        public bool ShowHeader
        {
            get { return _showheader; }
            set
            {
                
                _showheader = value;
                // The field's initial true reaches the composite only once this setter runs.
                Composite.ShowHeader = value;
            }
        }

        private bool _showheader=true;

        public void InitWorkBench(IWorkBench workBench)
        {
            this.WorkBench = workBench;
            // Each call builds a new composite, replacing the tab control in MainContent.
            Composite=new ViewPartComposit(this.WorkBench.MainContent);  
        }

        public int GetWorkBenchWindowCount()
        {
            return Composite.GetViewPartCount();
        }


        public IWorkBenchWindow GetActiveWorkBenchWindow()
        {
            return Composite.GetActiveViewPart() as IWorkBenchWindow;
        }



        public IWorkBenchWindow GetWorkBenchWindow(int index)
        {
            return Composite.GetViewPart(index) as IWorkBenchWindow;
        }
    }
}
