/*
 * Connects the CA service factory to the framework's bundle lifecycle. Start keeps the context in
 * a static field and registers one CAServiceFactory under the ICaServiceFactory contract. Stop
 * removes that registration, so Start must have run first.
 */
using log4net;
using PMSCommonApi.Consts;
using System.Reflection;
using PMSFramework.Core;
using PMSFramework.Service;
namespace PMSCAService
{
    public class BundleActivator : IBundleActivator
    {
        public static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Service
        /// </summary>
        private IServiceRegistration serviceRegistration;
        /// <summary>
        /// Public and static so any class in the bundle can reach the context; it stays null until
        /// Start assigns it.
        /// </summary>
        public static IBundleContext BundleContext;
        /// <summary>
        /// Bundle启动函数
        /// </summary>
        /// <param name="context"></param>
        public void Start(IBundleContext context)
        {
            BundleContext = context;
            serviceRegistration = context.RegisterService<PMSCommonApi.CA.ICaServiceFactory>(new CAServiceFactory(), null);
        }

        /// <summary>
        /// Bundle停止函数
        /// </summary>
        /// <param name="context"></param>
        public void Stop(IBundleContext context)
        {
            serviceRegistration.Unregister();
        }
    }
}
