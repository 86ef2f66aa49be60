/*
 * Connects the service to a bundle framework. On Start, the activator stores the supplied context
 * in a static field and registers a data-context builder and a console builder. Static helpers
 * then resolve the platform module service and the template service through that same context. The
 * helpers work only after Start has run, because BundleContext is null until then.
 */
using PMSFramework.Core;
using PMSFramework.Service;
using PMSPlatFrameWork.ui;
using ServiceContract.drarolia.zb;
using ServiceContract.drarolia.zb.Template;

namespace PMSZBService
{
    internal class MyPlatFrameWorkLisener : PlatFrameWorkLisener
    {
        public override void Notifyed(PlatFrameWorkLisenerEvent platFrameWorkLisenerEvent)
        {
           
            switch (platFrameWorkLisenerEvent)
            {
            }
        }
    }

    public class BundleActivator : IBundleActivator
    {
        // 声明日志对象
        public static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public static IBundleContext BundleContext;

        public static IPlatformModuleService GetModuleSvr()
        {
            // Resolves the service reference first, then the instance behind it.
            IServiceReference reference = BundleContext.GetServiceReference<IPlatformModuleService>();
             IPlatformModuleService moduleSvr = BundleContext.GetService<IPlatformModuleService>(reference);
             return moduleSvr;
        }

        public static ITemplateService GetTemplateService()
        {
            IServiceReference reference = BundleContext.GetServiceReference<ITemplateService>();
            ITemplateService templateService = BundleContext.GetService<ITemplateService>(reference);
            return templateService;
        }

		public void Start(IBundleContext context)
        { 
            // Stored statically so the lookup helpers and other classes can reach the framework
            // after activation.
            BundleContext = context;
            BundleContext.RegisterService<IZbDataContextBuilder>(new DataContextService(), null);
		    BundleContext.RegisterService<IZbConsleBuilder>(new ConsoleBuilderService(), null);
        }

        public void Stop(IBundleContext context)
        {
        }
    }
}
