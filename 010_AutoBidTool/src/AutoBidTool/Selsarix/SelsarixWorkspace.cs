using System;
using System.IO;
using AutoBidShared;

namespace AutoBidTool.Selsarix
{
    /// <summary>
    /// The folders of one generation. Artifacts (tender copy, quote and personnel choices, the three response files,
    /// audit) stay per task: the payload's output_dir, else data/mqtt_tasks/task_&lt;id&gt;/. The working folders
    /// (downloads, documents, assets, package stage, temporary) stand in one transaction folder that is removed at the
    /// end unless a failure asked to keep it.
    /// </summary>
    internal sealed class SelsarixWorkspace : IDisposable
    {
        private bool _preserve;

        internal SelsarixWorkspace(string baseDir, string taskId, string generationId, string outputDirectory)
        {
            string task = RuntimePaths.GetDataPath(baseDir, "mqtt_tasks", "task_" + SelsarixValues.SafeFileName(taskId));
            Artifacts = Path.GetFullPath(string.IsNullOrWhiteSpace(outputDirectory) ? task : outputDirectory);
            string generation = SelsarixValues.SafeFileName(string.IsNullOrWhiteSpace(generationId) ? Guid.NewGuid().ToString("N") : generationId);
            Root = Path.Combine(task, "selsarix_work", generation + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Downloads = Path.Combine(Root, "downloads");
            Documents = Path.Combine(Root, "documents");
            Assets = Path.Combine(Root, "assets");
            Package = Path.Combine(Root, "tb");
            Temporary = Path.Combine(Root, "temp");
            foreach (string directory in new[] { Artifacts, Downloads, Documents, Assets, Package, Temporary }) Directory.CreateDirectory(directory);
        }

        internal string Root { get; private set; }
        internal string Downloads { get; private set; }
        internal string Artifacts { get; private set; }
        internal string Documents { get; private set; }
        internal string Assets { get; private set; }
        internal string Package { get; private set; }
        internal string Temporary { get; private set; }

        /// <summary>Keeps the transaction folder for diagnosis.</summary>
        internal void PreserveTemporaryForFailure()
        {
            _preserve = true;
            SelsarixLogger.Warn("临平生成失败，保留事务目录：" + Root);
        }

        public void Dispose()
        {
            if (_preserve) return;
            try { if (Directory.Exists(Root)) Directory.Delete(Root, true); }
            catch (Exception ex) { SelsarixLogger.Warn("临平事务目录清理失败：" + ex.Message); }
        }
    }
}
