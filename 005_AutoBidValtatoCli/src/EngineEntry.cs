/*
 * Runs the command line from start to finish and returns a process exit code. It parses options,
 * attaches the application root, validates, configures runtime paths and checks where the
 * ServiceContract.drarolia assembly was loaded from. It then either saves the CA PIN or switches
 * the working directory and runs Workflow, printing the resulting artifact. Any exception thrown
 * inside the try is logged with the elapsed time, written to stderr and turned into exit code 1.
 */
using System;
using System.Diagnostics;

namespace AutoBidValtatoCli
{
    public static class EngineEntry
    {
        public static int Run(string[] args, string appRoot)
        {
            var stopwatch = Stopwatch.StartNew();
            // Initialized outside the try, so a failure here escapes instead of returning 1.
            Logger.Init();
            try
            {
                var options = CliOptions.Parse(args);
                // Assigned after Parse, so it bypasses Normalize and is used exactly as given.
                options.AppRoot = appRoot;
                options.Validate();
                RuntimePaths.Configure(options.AppRoot);
                // The on-disk location of the assembly actually loaded for PmsConsts is handed to
                // the validator and logged.
                var pmsAssemblyFile = typeof(ServiceContract.drarolia.Consts.PmsConsts).Assembly.Location;
                RuntimeAssetValidator.ValidateManagedAssemblyOrigin(options.AppRoot, "ServiceContract.drarolia.dll", pmsAssemblyFile);
                Logger.Info("Managed assembly isolation verified: ServiceContract.drarolia.dll=" + pmsAssemblyFile);
                // PIN saving exits before the working directory changes and before Workflow runs.
                if (options.SaveCaPin)
                {
                    var path = CaPinStore.SaveFromConsole();
                    Console.WriteLine("已使用 Windows DPAPI 保存 CA PIN: " + path);
                    return 0;
                }
                // Option paths were already made absolute during Parse, so this affects only
                // relative lookups made later.
                Environment.CurrentDirectory = options.AppRoot;
                // The mode label tests the same options in the same order as Validate's branches.
                Logger.Info("Run start: mode=" + (options.SignPdfOnly ? "headless-sign-pdf" : !string.IsNullOrEmpty(options.ResponseFile) ? "inspect-response"
                    : (!string.IsNullOrEmpty(options.BuildArchive) ? "inspect-build"
                    : (!string.IsNullOrEmpty(options.InspectDirectory) ? "inspect-tender"
                    : (options.Formal ? "formal-from-tender" : "project-from-tender"))))
                    + ", app_root=" + options.AppRoot);
                var artifact = Workflow.Run(options);
                Logger.Info("Run complete: elapsed_ms=" + stopwatch.ElapsedMilliseconds + ", artifact=" + artifact);
                Console.WriteLine(artifact);
                return 0;
            }
            catch (Exception ex)
            {
                // Every failure, including parse and validation errors, reaches this handler.
                Logger.Error("Run failed: elapsed_ms=" + stopwatch.ElapsedMilliseconds, ex);
                Console.Error.WriteLine(ex);
                return 1;
            }
        }
    }
}
