using System.IO;
using AutoBidShared;
using ServiceContract.drarolia.Public;

namespace AutoBidTool.Brarelia
{
    /// <summary>
    /// Points the client framework's temporary folders at the AutoBid data folder, as 011's
    /// PmsRuntimePathConfigurator does under CommonApplicationData; the worker names its base folder.
    /// </summary>
    internal static class PmsRuntimePathConfigurator
    {
        public static void Configure(string baseDir)
        {
            string tempRoot = RuntimePaths.GetDataPath(baseDir, "temporary");
            string tempFile = Path.Combine(tempRoot, "tempfile");
            AppHelper.AppTemporaryDir = EnsureTrailingSeparator(tempRoot);
            AppHelper.AppTempCopeDir = EnsureTrailingSeparator(tempFile);
            AppHelper.AppTempCopeDirByHtml = Path.Combine(tempFile, "Html");
            AppHelper.AppTempCopeDirByReport = EnsureTrailingSeparator(Path.Combine(tempFile, "report"));
            AppHelper.AppTempCopeDirByDownPath = EnsureTrailingSeparator(Path.Combine(tempRoot, "downLoad"));
            Directory.CreateDirectory(AppHelper.AppTemporaryDir);
            Directory.CreateDirectory(AppHelper.AppTempCopeDir);
            Directory.CreateDirectory(AppHelper.AppTempCopeDirByHtml);
            Directory.CreateDirectory(AppHelper.AppTempCopeDirByReport);
            Directory.CreateDirectory(AppHelper.AppTempCopeDirByDownPath);
        }

        private static string EnsureTrailingSeparator(string path)
        {
            return path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }
    }
}
