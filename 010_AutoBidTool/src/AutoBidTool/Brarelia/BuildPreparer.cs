/*
 * Turns the loaded data context into a fresh build directory for one chosen PDF. It saves the
 * context, then creates a uniquely named folder under the app temporary directory and points
 * BuildPath at it. Next it copies three config files from the context's temporary path and lets
 * the context copy user configuration. It then rebuilds every directory entry to hold a single PDF
 * node. Finally it copies the PDF in under a GUID name, registers it as the only attachment and
 * saves again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ServiceContract.drarolia;
using ServiceContract.drarolia.Consts;
using ServiceContract.drarolia.tb;
using ServiceContract.drarolia.Public;

namespace AutoBidTool.Brarelia
{
    internal static class BuildPreparer
    {
        /// <summary>
        /// Prepare a build directory for the given PDF.
        /// Updates BuildPath, copies configs, sets Attachments, and saves.
        /// </summary>
        public static void PrepareSinglePdfBuild(ITbDataContext dataContext, string bidPdf)
        {
            Logger.Info("Preparing build directory from PDF: " + bidPdf);

            // Save clean base.xml BEFORE setting BuildPath
            dataContext.Save();

            // A new GUID keeps repeated builds apart; the delete branch only matters if that
            // folder name already exists.
            var buildDir = Path.Combine(AppHelper.AppTemporaryDir, Guid.NewGuid().ToString());
            if (Directory.Exists(buildDir))
                Directory.Delete(buildDir, true);
            Directory.CreateDirectory(buildDir);

            // Update BuildPath
            dataContext.BuildPath = buildDir;
            Logger.Info("BuildPath: " + buildDir);

            // Copy essential config files from the temporary path (overwriting defaults)
            CopyIfExists(Path.Combine(dataContext.TemporaryPath, PmsConsts.SingXml), Path.Combine(buildDir, PmsConsts.SingXml));
            // A missing source file is logged and skipped, so it does not stop the build.
            CopyIfExists(Path.Combine(dataContext.TemporaryPath, PmsConsts.FileVersion), Path.Combine(buildDir, PmsConsts.FileVersion));
            CopyIfExists(Path.Combine(dataContext.TemporaryPath, AppHelper.TbDbName), Path.Combine(buildDir, AppHelper.TbDbName));

            // Copy user configuration via the data context.
            dataContext.CopyConfiguration();

            // Reset attachments.
            dataContext.BulidConfiguration.Attachments.AttachmentList = new System.Collections.Generic.List<ServiceContract.drarolia.Attachment>();

            // Give every directory a single PDF node.
            foreach (FileDirectory node in dataContext.BulidConfiguration.FileDirectorys.DirectoryList)
            {
                // Ensures index 0 exists so the assignment below stays in range. Any existing
                // first Nodes entry is replaced, and later entries in NodesList are left as they
                // are.
                if (node.NodesList.Count == 0)
                    node.NodesList.Add(new Nodes());
                node.NodesList[0] = new Nodes();
                // The PDF node takes its Text from the directory's Text and its Hint from the
                // directory's Token, with Offset 1.
                node.NodesList[0].NodeList.Add(new Node
                {
                    Token = PmsConsts.TokenModulePdf,
                    Text = node.Text,
                    Hint = node.Token,
                    Offset = 1,
                    DisplayName = PmsConsts.TbNodeDisplayName
                });
            }

            // Copy the selected PDF into build dir and register as attachment
            var destFileName = Guid.NewGuid().ToString() + Path.GetExtension(bidPdf);
            // The copy gets a GUID name plus the source extension, so bid.pdf becomes <guid>.pdf.
            // Only this relative name is stored in the attachment Value.
            var destFullPath = Path.Combine(buildDir, destFileName);
            // If the source is missing or locked this throws. By then BuildPath and the directory
            // nodes have already been changed in memory, but the second Save has not run.
            File.Copy(bidPdf, destFullPath, true);
            Logger.Info("Build PDF copied: " + destFullPath);

            // The list was reset above, so this attachment is its only entry.
            dataContext.BulidConfiguration.Attachments.AttachmentList.Add(new ServiceContract.drarolia.Attachment
            {
                FileType = "",
                Relation = "",
                Token = PmsConsts.BusToken,
                Value = destFileName,
                DisplayName = PmsConsts.TbAttachmentDisplayName
            });

            // The second save persists BuildPath, the rebuilt nodes and the new attachment
            // together.
            dataContext.Save();
            Logger.Info("Build configuration saved with official four-entry layout.");
        }

        /// <summary>
        /// Overwrites dest when source exists. Otherwise it only logs a warning and does not throw.
        /// </summary>
        private static void CopyIfExists(string source, string dest)
        {
            if (File.Exists(source))
            {
                File.Copy(source, dest, true);
                Logger.Info("Copied config file: " + source + " -> " + dest);
            }
            else
            {
                Logger.Warn("Config file missing, skipped: " + source);
            }
        }
    }
}
