/*
 * Resolves platform services from a bundle context and finds the active workbench and its main
 * window. GetBundleService does the lookup by type, and the typed getters wrap it. The main-window
 * helpers chain from IMainPlatForm to the active workbench and then to its active window.
 */
using System;
using PMSFramework.Core;
using PMSFramework.Service;
using PMSPlatFrameWork.ui;
using ServiceContract.drarolia.Consts;

namespace ServiceContract.drarolia.Public
{
    public class PlatFormHelper
    {
        public static T GetBundleService<T>(IBundleContext bundleContext) where T : class
        {
            IServiceReference infoServiceReference = bundleContext.GetServiceReference<T>();

            // Returns null when no reference is registered, so every typed getter can return null.
            return (infoServiceReference != null ? bundleContext.GetService<T>(infoServiceReference) : null);

        }

        public static IButtonCommand GetButtonCommandSvr(IBundleContext bundleContext)
        {
            return GetBundleService<IButtonCommand>(bundleContext);
        }

        public static IInputCommand GetInputCommandSvr(IBundleContext bundleContext)
        {
            return GetBundleService<IInputCommand>(bundleContext);
        }

        public static IButtonCommandUpdate GetButtonCommandUpdateSvr(IBundleContext bundleContext)
        {
            return GetBundleService<IButtonCommandUpdate>(bundleContext);
        }


        public static IWorkBench GetActiveWorkBench(IBundleContext bundleContext)
        {
            // Returns null when the platform service is not registered.
            return GetPlatFormSvr(bundleContext)?.GetActiveWorkBench();
        }

        public static IWorkBenchWindow GetActiveWorkWind(IWorkBench workBench)
        {
            return workBench.GetActiveWorkBenchWindow();
        }

        public static IWorkBenchWindow GetMainWindow(IWorkBench workBench)
        {
            var wind = GetActiveWorkWind(workBench);
            IEasyViewPart win = wind as IEasyViewPart;
            // The active window counts as the main window only if it is an IEasyViewPart whose
            // ViewToken is "main" in any letter case. Otherwise the method returns null, even when
            // some other window is active.
            if (win != null && string.Equals("main", win.ViewToken, StringComparison.OrdinalIgnoreCase))
            {
                return wind;
            }

            return null;
        }

        public static IMainPlatForm GetPlatFormSvr(IBundleContext bundleContext)
        {
            return GetBundleService<IMainPlatForm>(bundleContext);
        }

        public static IWorkBenchWindow GetMainWindow(IBundleContext bundleContext)
        {
            return GetMainWindow(GetPlatFormSvr(bundleContext).GetActiveWorkBench());
        }


        public static T GetServiceByToken<T>(IBundleContext bundleContext, string serviceToken) where T: class
        {
            // Looks the service up by a string token instead of by type, then casts it to T.
            var serviceReference = bundleContext.GetServiceReference(serviceToken);
            return bundleContext.GetService<T>(serviceReference);
        }


    }

}
