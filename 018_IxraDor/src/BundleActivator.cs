/*
 * Plugs the module into the host framework. Start stores the bundle context in a static field and
 * registers a DataContextService and a ConsoleBuilderService under their contract interfaces. The
 * static helpers then resolve the platform module service and the main window through that stored
 * context. They rely on Start having run first, because until then BundleContext is null.
 */
using System.Reflection;
using log4net;
using PMSFramework.Core;
using PMSPlatFrameWork.ui;
using ServiceContract.drarolia;
using ServiceContract.drarolia.Public;
using ServiceContract.drarolia.tb;

namespace IxraDor
{
    public class BundleActivator:IBundleActivator
    {
        public static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public static IBundleContext BundleContext;

        public static IPlatformModuleService GetModuleSvr()
        {
            var serviceReference = BundleContext.GetServiceReference<IPlatformModuleService>();
            var moduleSvr = BundleContext.GetService<IPlatformModuleService>(serviceReference);
            return moduleSvr;
        }

        public void Start(IBundleContext context)
        {
            BundleContext = context;
            BundleContext.RegisterService<ITbDataContextBuilder>(new DataContextService(), null);
            BundleContext.RegisterService<ITbConsleBuilder>(new ConsoleBuilderService(), null);
        }

        public void Stop(IBundleContext context)
        {
        }

        public static System.Windows.Window GetMainWindow()
        {
            return PlatFormHelper.GetMainWindow(PlatFormHelper.GetActiveWorkBench(BundleContext)) as System.Windows.Window;
        }
    }
}
