/*
 * Main platform object that owns one workbench and one window factory, passes factory
 * registrations through and lets listeners receive framework events. Creating a window runs the
 * factory, adds the result as a tab and activates it, and destroying removes the tab. The
 * workbench exists as soon as this object does, through the property initializer.
 */
using System.Collections.Generic;
using PMSFramework.Core;

namespace PMSPlatFrameWork.ui.defaultview
{
    public class DefalutMainFrameForm : IMainPlatForm
    {
        private readonly IBundleContext _sysContext;

        #region interface

        private WorkBenchWindowFactory WorkBenchFac { get; } =new WorkBenchWindowFactory();

        private IWorkBench WorkBench { get; } = new WorkBench();


        private readonly List<PlatFrameWorkLisener> _listlistener = new List<PlatFrameWorkLisener>();

        public DefalutMainFrameForm(IBundleContext bundleContext)
        {
            _sysContext = bundleContext;
        }

        public IBundleContext SysBundleContext => _sysContext;

        public IWorkBench GetActiveWorkBench()
        {
            return WorkBench;
        }

        public IWorkBenchWindows GetWorkBenchWindows()
        {
            return WorkBench.GetWorkBenchWindws();
        }

        public IWorkBenchWindow GetActiveWorkBenchWindow()
        {
            return WorkBench.GetActiveWorkBenchWindow();
        }

        public void RegisterWorkBenchWindowFactory(string aToken, string aDescription, CreateNewWorkBenchWindow aCreate)
        {
            WorkBenchFac.RegisterFactory(aToken, aDescription, aCreate);
        }

        public void UnRegisterWorkBenchWindowFactory(string aToken)
        {
            WorkBenchFac.UnRegisterFactory(aToken);
        }

        public IWorkBenchWindow CreateWorkBenchWindow(IWorkBench workBench, string aToken, string aParameter)
        {
            // aMdi is always true here, and the window is added to this form's own workbench
            // whatever workbench the factory receives.
            var win = WorkBenchFac.CreateWorkBenchWindow(workBench, aToken, aParameter, true);
            // Adding must come before activation, since activation searches existing tabs by
            // reference. If a tab with that token is already open, the add is skipped, activation
            // selects the older tab, and the new instance is returned.
            WorkBench.GetWorkBenchWindws().AddWorkBenchWindow(win);
            if (win != null)
                win.WorkBenchWindowActive = true;
            return win;
        }

        public void DestroyWorkBenchWindow(IWorkBenchWindow aWorkBenchWindow)
        {
            WorkBench.GetWorkBenchWindws().RemoveWorkBenchWindow(aWorkBenchWindow);
        }


        public void AddPlatFormWorkListener(PlatFrameWorkLisener platFrameWorkLisener)
        {
            _listlistener.Add(platFrameWorkLisener);
        }

        public void RemovePlatFormWorkListener(PlatFrameWorkLisener platFrameWorkLisener)
        {
            _listlistener.Remove(platFrameWorkLisener);
        }

        public void NotifyFrameworkEvent(PlatFrameWorkLisenerEvent e)
        {
            // Listeners run in registration order; adding or removing listeners during a call
            // makes the enumeration throw InvalidOperationException.
            foreach (var lisener in _listlistener)
            {
                lisener.Notifyed(e);
            }
        }

        #endregion
    }
}
