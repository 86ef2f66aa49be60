/*
 * Keeps the context passed to Start in a static field for later use elsewhere, and exposes one
 * shared log4net logger; Stop does nothing.
 */
using PMSFramework.Core;

namespace PMSPDFHelperByITextSharp
{
    public class BundleActivator : IBundleActivator
    {
        /// <summary>
        /// Null until Start runs, and Stop leaves it set.
        /// </summary>
        public static IBundleContext BundleContext;
        /// <summary>
        ///  启动插件是被调用
        /// </summary>
        /// <param name="context"></param>
        public void Start(IBundleContext context)
        {
            //这里将context记录下来，方便以后使用其中的对象
            BundleActivator.BundleContext = context;
        }

        /// <summary>
        /// 当插件停止时将执行操作。
        /// </summary>
        /// <param name="context"></param>
        public void Stop(IBundleContext context)
        {
            //这里基本不做操作
        }

        /// <summary>
        /// The logger is named after BundleActivator, found by reflection.
        /// </summary>
        public static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
