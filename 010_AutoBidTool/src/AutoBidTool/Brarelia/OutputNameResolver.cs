/*
 * Picks the path for the bid file and, on every call, gives the context's configuration a new
 * TbGuid. An explicit file path is returned unchanged. Otherwise the name is built from the bidder
 * summary value, the project name or a default, plus the TbGuid and the ".投标文件" extension, inside
 * the output folder.
 */
using System;
using System.IO;
using AutoBidBrareliaCli;
using ServiceContract.drarolia.tb;

namespace AutoBidTool.Brarelia {
    internal static class OutputNameResolver {
        /// <summary>
        /// Throws on a null context. The output folder is created even when an explicit file path
        /// is then returned.
        /// </summary>
        public static string Resolve(ITbDataContext dataContext, string requestedOutput, string requestedOutputDir, string fallbackDir) {
            if (dataContext == null) {
                throw new InvalidOperationException("TB context creation returned null.");
            }

            string outputDir = PathHelper.GetRequestedOutputDirectory(requestedOutput, requestedOutputDir, fallbackDir);
            if (string.IsNullOrWhiteSpace(outputDir)) outputDir = System.Environment.CurrentDirectory;
            if (!Directory.Exists(outputDir)) Directory.CreateDirectory(outputDir);

            // Runs before the branch below, so explicit paths also get a freshly generated TbGuid.
            EnsureSoftwareBidGuid(dataContext);

            if (!PathHelper.IsDirectoryOutput(requestedOutput) && !string.IsNullOrWhiteSpace(requestedOutput)) {
                Logger.Info("Using explicit output path with generated TbGuid: " + requestedOutput);
                return requestedOutput;
            }

            // Name priority: the bidder value from the summary node, then the project name, then
            // "投标文件".
            string tbName = FieldWriter.GetSummaryValue(
                dataContext.Configuration,
                ServiceContract.drarolia.Consts.PmsConsts.NodeTokenTb,
                ServiceContract.drarolia.Consts.PmsConsts.TokenTbr);
            if (string.IsNullOrWhiteSpace(tbName)) tbName = dataContext.ProjectName;
            if (string.IsNullOrWhiteSpace(tbName)) tbName = "投标文件";

            string ext = ".投标文件";
            // A name "X" with TbGuid "1A2B3C4D" gives "X(1A2B3C4D).投标文件". Sanitizing the whole
            // name turns path separators inside tbName into '_'.
            string fileName = PathHelper.SanitizeFileName(tbName + "(" + dataContext.Configuration.TbGuid + ")" + ext);
            string outputPath = Path.Combine(outputDir, fileName);
            Logger.Info("Resolved software-style output path: " + outputPath);
            return outputPath;
        }

        private static void EnsureSoftwareBidGuid(ITbDataContext dataContext) {
            // The first hyphen-separated group of an upper-case GUID, which is 8 hex characters.
            string tbGuid = Guid.NewGuid().ToString().ToUpperInvariant().Split('-')[0];
            dataContext.Configuration.TbGuid = tbGuid;
            ClientParity.EnsureTbGuid(dataContext.Configuration);
            Logger.Info("Generated TbGuid: " + tbGuid);
        }
    }
}
