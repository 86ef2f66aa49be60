using System;
using System.Collections.Generic;
using System.IO;
using PMSFramework.Core;
using ServiceContract.drarolia;
using ServiceContract.drarolia.zb;

namespace AutoBidTool.Brarelia
{
    internal sealed class ZbArchiveExtractionException : Exception
    {
        public ZbArchiveExtractionException(string message) : base(message)
        {
        }

        public ZbArchiveExtractionException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Reads a tender file's summary (招标信息) through the tender bundle: every summary item by its token
    /// and by its caption, for the bid template's fill data. The tender's Configuration.xml is kept in outputDir.
    /// </summary>
    internal sealed class ZbSummaryExtractor
    {
        private readonly string _baseDir;

        public ZbSummaryExtractor(string baseDir)
        {
            _baseDir = baseDir;
        }

        public IDictionary<string, string> Extract(string tenderFile, string outputDir)
        {
            IZbDataContext zb;
            try
            {
                IBundleContext context = FrameworkBootstrap.CreateContextWithServices();
                var builder = FrameworkBootstrap.GetService<IZbDataContextBuilder>(context);
                if (builder == null) throw new ZbArchiveExtractionException("The tender bundle service is not registered.");
                zb = builder.CreateDataContext(tenderFile, builder.GetFileType(tenderFile));
            }
            catch (ZbArchiveExtractionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ZbArchiveExtractionException("Tender file could not be opened: " + ex.Message, ex);
            }
            if (zb == null || zb.Configuration == null)
                throw new ZbArchiveExtractionException("Tender file could not be opened: " + tenderFile);

            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (zb.Configuration.Summarys != null)
            {
                foreach (SummaryTitle title in zb.Configuration.Summarys.SummaryTitleList)
                {
                    foreach (var group in title.SummaryItemList)
                    {
                        foreach (SummaryItem item in group.SummaryItemList)
                        {
                            if (!string.IsNullOrWhiteSpace(item.Token) && !values.ContainsKey(item.Token)) values[item.Token] = item.Value ?? "";
                            if (!string.IsNullOrWhiteSpace(item.Text) && !values.ContainsKey(item.Text)) values[item.Text] = item.Value ?? "";
                        }
                    }
                }
            }
            if (!string.IsNullOrWhiteSpace(outputDir) && !string.IsNullOrWhiteSpace(zb.TemporaryPath))
            {
                string configuration = Path.Combine(zb.TemporaryPath, "Configuration.xml");
                if (File.Exists(configuration))
                {
                    Directory.CreateDirectory(outputDir);
                    File.Copy(configuration, Path.Combine(outputDir, "zb_Configuration.xml"), true);
                }
            }
            Logger.Info("Tender summary extracted: items=" + values.Count + ", file=" + tenderFile);
            return values;
        }
    }
}
