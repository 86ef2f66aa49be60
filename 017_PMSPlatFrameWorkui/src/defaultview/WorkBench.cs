/*
 * Main window that lays out a status row, a toolbar row and a main row, and hosts the tabbed
 * windows in the main row. The constructor creates the window list and hands itself over, which
 * places the tab control into MainContent. The window queries all delegate to that list. Closing
 * the window ends the application when shutdown is explicit.
 */
using System.Windows;
using System.Windows.Controls;

namespace PMSPlatFrameWork.ui.defaultview
{
    public  class WorkBench : CustomMainWindow, IWorkBench
    {
        private ucDefaultWorkBench _uc= new ucDefaultWorkBench();
        private IStatusBar _status = null;
        private ICommandBarPMS _toolbar = null;

        public WorkBench()
        {
            this.Content = _uc;
            
            this.WorkBenchWindows = new WorkBenchWindows();
            // InitWorkBench reads MainContent, so _uc must already exist; its field initializer
            // runs before this constructor body.
            this.WorkBenchWindows.InitWorkBench(this);

            Closed += WorkBench_Closed;
        }
        public  void ShutDown()
        {
            this.Close();
        }

        private void WorkBench_Closed(object sender, System.EventArgs e)
        {
            // With OnExplicitShutdown the application keeps running after this window closes, so
            // Shutdown is called here.
            if (System.Windows.Application.Current.ShutdownMode == ShutdownMode.OnExplicitShutdown)
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

      


        private IWorkBenchWindows WorkBenchWindows { get; set; }

        //workbench windows
        public IWorkBenchWindow GetActiveWorkBenchWindow()
        {
            return this.WorkBenchWindows.GetActiveWorkBenchWindow();
        }

        public int GetWorkBenchWindowCount()
        {
            return this.WorkBenchWindows.GetWorkBenchWindowCount();
        }

        public IWorkBenchWindow GetWorkBenchWindow(int index)
        {
            return this.WorkBenchWindows.GetWorkBenchWindow(index);
        }

        public IWorkBenchWindows GetWorkBenchWindws()
        {

            return this.WorkBenchWindows;
        }

        //Sub parts
        public IStatusBar StatusBar
        {
            get { return _status; }
            // The value must be non-null because its Show flag decides whether the status row is
            // visible or collapsed.
            set
            {
                _status = value;
                _uc.RowStatus.Content = value;
                if (value.Show)
                    _uc.RowStatus.Visibility = Visibility.Visible;
                else
                    _uc.RowStatus.Visibility = Visibility.Collapsed;
            }
        }

        public ICommandBarPMS CommandBar
        {

            get { return _toolbar; }
            // Same rule as StatusBar: Show decides whether the toolbar row is visible.
            set
            {
                _toolbar = value;
                _uc.RowToolBar.Content = value;
                if (value.Show)
                    _uc.RowToolBar.Visibility = Visibility.Visible;
                else
                    _uc.RowToolBar.Visibility = Visibility.Collapsed;
            }
        }

        public UserControl MainContent
        {
            get { return _uc.RowMain; }
            // Assignments are ignored; the main row stays fixed.
            set
            {
            }
        }



    }
}
