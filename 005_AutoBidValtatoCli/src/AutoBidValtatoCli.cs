/*
 * Turns a built response-file archive into a readable text report, prepares a build directory
 * around a bid PDF, and stores or loads a CA PIN for the current Windows user. BuildInspector
 * unpacks the archive into a fresh folder and deserializes its configuration. It then writes
 * tab-separated sections for filled summary fields, filled SingTender fields, attachments and
 * every unpacked file with its size. BuildPreparer saves the data context and copies its working
 * files into a new GUID-named folder. It rebuilds the directory nodes and registers the copied PDF
 * as the single attachment. CaPinStore encrypts the PIN with ProtectedData, and Load prefers
 * HostPin when it is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ServiceContract.drarolia;
using ServiceContract.drarolia.Consts;
using ServiceContract.drarolia.Public;
using ServiceContract.drarolia.tb;

namespace AutoBidValtatoCli
{
    internal static class BuildInspector
    {
        public static string Run(string archive, string outputDirectory)
        {
            Directory.CreateDirectory(outputDirectory);
            string unpacked = Path.Combine(outputDirectory, "unpacked");
            // Recreating the folder keeps files from an earlier run out of the [Files] section.
            if (Directory.Exists(unpacked)) Directory.Delete(unpacked, true);
            Directory.CreateDirectory(unpacked);
            if (!PMZip.PmZipUtils.Un7Z(archive, unpacked, ""))
                throw new InvalidDataException("无法解压响应文件构建包。");
            string tbPath = Path.Combine(unpacked, PmsConsts.TbTemplateFile);
            if (!File.Exists(tbPath)) throw new FileNotFoundException("解包后缺少响应配置文件。", tbPath);
            Configuration configuration = XmlSerializerHelper.XmlDeserializeFromFile<Configuration>(tbPath, Encoding.UTF8, true);
            string reportPath = Path.Combine(outputDirectory, "filled-fields.txt");
            List<string> lines = new List<string>();
            lines.Add("示范手工响应文件填写内容");
            lines.Add("Archive=" + archive);
            lines.Add("PrjGuid=" + Clean(configuration.PrjGuid));
            lines.Add("TbGuid=" + Clean(configuration.TbGuid));
            lines.Add("Version=" + Clean(configuration.Version));
            lines.Add("");
            lines.Add("[SummaryFields]");
            // Unlike the two sections below, Summarys is not null-checked here. Only items whose
            // Value is non-blank are reported, one tab-separated line each: title token, item
            // token, text, value.
            foreach (SummaryTitle title in configuration.Summarys.SummaryTitleList)
            {
                foreach (SummaryItems group in title.SummaryItemList)
                {
                    foreach (SummaryItem item in group.SummaryItemList)
                    {
                        if (!string.IsNullOrWhiteSpace(item.Value))
                            lines.Add(Clean(title.Token) + "\t" + Clean(item.Token) + "\t" + Clean(item.Text) + "\t" + Clean(item.Value));
                    }
                }
            }
            lines.Add("");
            lines.Add("[SingTenderFields]");
            if (configuration.SingTenders != null)
            {
                foreach (SingTender tender in configuration.SingTenders.SingTenderList)
                {
                    if (!string.IsNullOrWhiteSpace(tender.Value))
                        lines.Add(Clean(tender.Token) + "\t" + Clean(tender.Text) + "\t" + Clean(tender.Value));
                }
            }
            lines.Add("");
            lines.Add("[Attachments]");
            if (configuration.Attachments != null)
            {
                // Every attachment is listed whether or not it has a Value, with its file hash as
                // the fourth column.
                foreach (Attachment attachment in configuration.Attachments.AttachmentList)
                    lines.Add(Clean(attachment.Token) + "\t" + Clean(attachment.DisplayName) + "\t" + Clean(attachment.Value) + "\t" + Clean(attachment.FileHash));
            }
            lines.Add("");
            lines.Add("[Files]");
            foreach (string file in Directory.GetFiles(unpacked, "*", SearchOption.AllDirectories).OrderBy(x => x))
                lines.Add(file.Substring(unpacked.Length).TrimStart('\\') + "\t" + new FileInfo(file).Length.ToString());
            File.WriteAllLines(reportPath, lines.ToArray(), Encoding.UTF8);
            return reportPath;
        }

        private static string Clean(string value)
        {
            // Null becomes "", and CR, LF and tab each become a space, so "a\tb" yields "a b".
            // This keeps each record on one line with its tab columns intact.
            return (value ?? "").Replace("\r", " ").Replace("\n", " ").Replace("\t", " ");
        }
    }

    internal static class BuildPreparer
    {
        public static void Prepare(ITbDataContext dataContext, string bidPdf)
        {
            // Saves first so that the files copied from TemporaryPath hold the current edits.
            dataContext.Save();
            string build = Path.Combine(AppHelper.AppTemporaryDir, Guid.NewGuid().ToString());
            Directory.CreateDirectory(build);
            // BuildPath is set before the file copies and before CopyConfiguration runs.
            dataContext.BuildPath = build;
            // Copy only warns when a file is absent, so none of these four files is required.
            Copy(dataContext.TemporaryPath, build, PmsConsts.SingXml);
            Copy(dataContext.TemporaryPath, build, PmsConsts.FileVersion);
            Copy(dataContext.TemporaryPath, build, "tb" + PmsConsts.FileVersion);
            Copy(dataContext.TemporaryPath, build, AppHelper.TbDbName);
            string inputInterfaceDefinition = Path.Combine(dataContext.TemporaryPath, PmsConsts.InputInterfaceConfPath);
            // The input interface definition is only logged here; it is never copied into the
            // build folder.
            if (File.Exists(inputInterfaceDefinition))
                Logger.Info("InputInterface.xml retained in the working directory and excluded from the final build (official client parity): " + inputInterfaceDefinition);
            dataContext.CopyConfiguration();
            // A new empty list drops any attachments carried over by CopyConfiguration, which
            // leaves the PDF added below as the only attachment.
            dataContext.BulidConfiguration.Attachments.AttachmentList = new List<Attachment>();
            foreach (FileDirectory directory in dataContext.BulidConfiguration.FileDirectorys.DirectoryList)
            {
                // Index 0 is created when missing and then replaced with a fresh Nodes. Nodes
                // already at index 0 are discarded, later entries are kept, and each directory
                // gets one PDF node that carries its Text and uses its Token as the Hint.
                if (directory.NodesList.Count == 0) directory.NodesList.Add(new Nodes());
                directory.NodesList[0] = new Nodes();
                directory.NodesList[0].NodeList.Add(new Node
                {
                    Token = PmsConsts.TokenModulePdf,
                    Text = directory.Text,
                    Hint = directory.Token,
                    Offset = 1,
                    DisplayName = PmsConsts.TbNodeDisplayName
                });
            }
            // The PDF is copied under a random GUID name, overwriting any file of that name. The
            // attachment's Value refers to that name rather than the source file name.
            string pdfName = Guid.NewGuid().ToString() + ".pdf";
            File.Copy(bidPdf, Path.Combine(build, pdfName), true);
            dataContext.BulidConfiguration.Attachments.AttachmentList.Add(new Attachment
            {
                FileType = "",
                Relation = "",
                Token = PmsConsts.BusToken,
                Value = pdfName,
                DisplayName = PmsConsts.TbAttachmentDisplayName
            });
            // A second save follows the configuration changes above.
            dataContext.Save();
            Logger.Info("Build directory prepared: " + build + ", attachment=" + pdfName);
        }

        private static void Copy(string source, string target, string name)
        {
            string path = Path.Combine(source, name);
            if (File.Exists(path))
            {
                File.Copy(path, Path.Combine(target, name), true);
                return;
            }
            Logger.Warn("Optional build file missing: " + path);
        }
    }

    internal static class CaPinStore
    {
        /// <summary>
        /// The same entropy bytes go to both Protect and Unprotect; changing them makes previously
        /// saved PINs undecryptable.
        /// </summary>
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("AutoBid-Valtato-ESign-CA-PIN-v1");
        // The PIN a host hands over (package --pin-env); the saved DPAPI PIN otherwise.
        internal static string HostPin;

        /// <summary>
        /// Interactive input is typed twice and compared ordinally; redirected input is read once.
        /// CurrentUser scope means only the same Windows user can decrypt the file, and the saved
        /// path is returned.
        /// </summary>
        public static string SaveFromConsole()
        {
            string first = ReadSecret("请输入 CA PIN（不回显）: ");
            if (string.IsNullOrEmpty(first)) throw new InvalidOperationException("CA PIN 不能为空。");
            if (!Console.IsInputRedirected)
            {
                string second = ReadSecret("请再次输入 CA PIN: ");
                if (!string.Equals(first, second, StringComparison.Ordinal))
                    throw new InvalidOperationException("两次输入的 CA PIN 不一致。");
                second = null;
            }
            byte[] plain = Encoding.UTF8.GetBytes(first);
            byte[] cipher = null;
            first = null;
            try
            {
                cipher = System.Security.Cryptography.ProtectedData.Protect(
                    plain, Entropy, System.Security.Cryptography.DataProtectionScope.CurrentUser);
                string path = GetPath();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, cipher);
                return path;
            }
            finally
            {
                // Both buffers are zeroed even when Protect or the file write throws.
                Array.Clear(plain, 0, plain.Length);
                if (cipher != null) Array.Clear(cipher, 0, cipher.Length);
            }
        }

        public static string Load()
        {
            // A host-supplied PIN wins outright, so the saved file is not read or checked.
            if (!string.IsNullOrEmpty(HostPin)) return HostPin;
            string path = GetPath();
            if (!File.Exists(path))
                throw new InvalidOperationException("未配置 CA PIN；请先在本机 PowerShell 运行 AutoBidValtatoCli.exe --save-ca-pin。");
            byte[] cipher = File.ReadAllBytes(path);
            byte[] plain = null;
            try
            {
                plain = System.Security.Cryptography.ProtectedData.Unprotect(
                    cipher, Entropy, System.Security.Cryptography.DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(plain);
            }
            catch (System.Security.Cryptography.CryptographicException ex)
            {
                throw new InvalidOperationException("CA PIN 无法由当前 Windows 用户解密；请重新运行 --save-ca-pin。", ex);
            }
            finally
            {
                Array.Clear(cipher, 0, cipher.Length);
                if (plain != null) Array.Clear(plain, 0, plain.Length);
            }
        }

        private static string GetPath()
        {
            // The PIN file lives at <data root>\secrets\ca-pin.dpapi.
            return System.IO.Path.Combine(DataRoot.Get(), "secrets", "ca-pin.dpapi");
        }

        /// <summary>
        /// The prompt goes to stderr, which leaves stdout free. Redirected input is read as a line
        /// and trimmed, and end of input yields "". Interactive input is read without echo and not
        /// trimmed: Backspace removes the last character, control characters are ignored and Enter
        /// ends it.
        /// </summary>
        private static string ReadSecret(string prompt)
        {
            Console.Error.Write(prompt);
            if (Console.IsInputRedirected)
            {
                string line = Console.ReadLine();
                return line == null ? "" : line.Trim();
            }
            StringBuilder builder = new StringBuilder();
            while (true)
            {
                ConsoleKeyInfo key = Console.ReadKey(true);
                if (key.Key == ConsoleKey.Enter) break;
                if (key.Key == ConsoleKey.Backspace)
                {
                    if (builder.Length > 0) builder.Length--;
                    continue;
                }
                if (!char.IsControl(key.KeyChar)) builder.Append(key.KeyChar);
            }
            Console.Error.WriteLine();
            return builder.ToString();
        }
    }
}
