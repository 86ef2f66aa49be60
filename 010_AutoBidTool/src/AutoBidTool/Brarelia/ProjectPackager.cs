using System.IO;
using ServiceContract.drarolia.tb;

namespace AutoBidTool.Brarelia
{
    internal static class ProjectPackager
    {
        /// <summary>SHA-256 of every build attachment into its FileHash (as 005's ProjectPackager does).</summary>
        public static void UpdateAttachmentHashes(ITbDataContext context)
        {
            if (context == null || context.BulidConfiguration == null || context.BulidConfiguration.Attachments == null) return;
            foreach (var attachment in context.BulidConfiguration.Attachments.AttachmentList)
            {
                var path = Path.Combine(context.BuildPath, attachment.Value ?? "");
                if (!File.Exists(path)) continue;
                using (var sha = System.Security.Cryptography.SHA256.Create())
                using (var stream = File.OpenRead(path))
                {
                    var bytes = sha.ComputeHash(stream);
                    var value = new System.Text.StringBuilder(bytes.Length * 2);
                    foreach (var b in bytes) value.Append(b.ToString("x2"));
                    attachment.FileHash = value.ToString();
                }
            }
        }

        /// <summary>The build folder as the 7z archive the client tool seals into a formal bid file (level 3, no password).</summary>
        public static bool CreateOfficialSevenZip(string buildPath, string output7z, string baseDir)
        {
            if (string.IsNullOrWhiteSpace(buildPath) || !Directory.Exists(buildPath)) return false;
            if (File.Exists(output7z)) File.Delete(output7z);
            bool ok = PMZip.PmZipUtils.Zip7Z(buildPath, output7z, "", 3) && File.Exists(output7z);
            Logger.Info("Build package 7z: " + output7z + ", ok=" + ok);
            return ok;
        }
    }
}
