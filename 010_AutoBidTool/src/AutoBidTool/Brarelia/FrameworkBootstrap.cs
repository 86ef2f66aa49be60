/*
 * Creates one PMS framework bundle context per process, starts three bundle activators on it, and
 * returns that same context to every later caller; GetService fetches a service of type T from a
 * context, or null when no reference is registered.
 */
using PMSFramework.Core;
using PMSFramework.Core.Root;

namespace AutoBidTool.Brarelia {
    internal static class FrameworkBootstrap {
        private static readonly object SyncRoot = new object();
        private static IBundleContext SharedContext;

        public static IBundleContext CreateContextWithServices() {
            // The lock makes framework creation and activator start happen once even when the
            // first calls race. SharedContext is set only after all three Start calls return, so
            // an exception leaves it null and the next call builds a new framework.
            lock (SyncRoot) {
                if (SharedContext != null) {
                    Logger.Info("Reusing PMS framework context.");
                    return SharedContext;
                }

                Logger.Info("Creating PMS framework.");
                IBundleContext context = new FrameworkFactory().CreateFramework().GetBundleContext();
                Logger.Info("Starting bundle activators: PMSCAService, PMSZBService, IxraDor.");
                new PMSCAService.BundleActivator().Start(context);
                new PMSZBService.BundleActivator().Start(context);
                new IxraDor.BundleActivator().Start(context);
                SharedContext = context;
                return SharedContext;
            }
        }

        public static T GetService<T>(IBundleContext context) where T : class {
            var reference = context.GetServiceReference<T>();
            return reference == null ? null : context.GetService<T>(reference);
        }
    }
}
