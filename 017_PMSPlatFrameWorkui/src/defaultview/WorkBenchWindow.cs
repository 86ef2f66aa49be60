/*
 * Base tab window that remembers its workbench and turns marking itself active into selecting its
 * own tab.
 */
namespace PMSPlatFrameWork.ui.defaultview
{
    public class WorkBenchWindow : EasyViewPart,IWorkBenchWindow
    {
        public  WorkBenchWindow()
        {
        }

        public void UpdateWorkBenchWindow()
        {

        }


        private IWorkBench _workBench;

        public bool WorkBenchWindowActive
        {
            get { return Active; }
            // Setting true also asks the workbench's window list to select this tab by reference;
            // before InitWorkBench, or when set false, only the flag changes.
            set
            {
                this.Active = value;
                if (Active)
                {
                    _workBench?.GetWorkBenchWindws().ActiveWorkBenchWindow(this);
                }

            }
        }

        public void InitWorkBench(IWorkBench workBench)
        {
            _workBench = workBench;
        }

        public IWorkBench GetWorkBench()
        {
            return _workBench;
        }
    }
}
