using System;
using System.Collections.Generic;
using System.IO;
using AutoBidShared.Concurrency;
using PMSFramework.Core;
using AutoBidBrareliaCli;
using ServiceContract.drarolia.Consts;
using ServiceContract.drarolia.Public;
using ServiceContract.drarolia.tb;
using ServiceContract.drarolia.zb;

namespace AutoBidTool.Brarelia
{
    /// <summary>
    /// gen_bid: the tender file opened through the bundles, the bid PDF sealed (tg-v5-api), put into a
    /// single-PDF build, and released as a PMCA-sealed formal bid file named as the client tool names it.
    /// </summary>
    internal sealed class BrareliaBidWorkflow
    {
        private readonly string _baseDir;

        public BrareliaBidWorkflow(string baseDir)
        {
            _baseDir = baseDir;
        }

        public GenBidResult GenerateBid(GenBidOptions options)
        {
            return GlobalCaMutex.Execute("gen_bid", Logger.Info, Logger.Warn, () => GenerateBidCore(options));
        }

        private GenBidResult GenerateBidCore(GenBidOptions options)
        {
            IBundleContext context = FrameworkBootstrap.CreateContextWithServices();
            var zbBuilder = FrameworkBootstrap.GetService<IZbDataContextBuilder>(context);
            var tbBuilder = FrameworkBootstrap.GetService<ITbDataContextBuilder>(context);
            if (zbBuilder == null || tbBuilder == null)
                throw new GenBidException("DEPENDENCY_MISSING", "The tender or bid bundle service is not registered.");

            IZbDataContext zb = zbBuilder.CreateDataContext(options.ZbFile, zbBuilder.GetFileType(options.ZbFile));
            if (zb == null)
                throw new GenBidException("ZB_OPEN_FAILED", "Tender file could not be opened: " + options.ZbFile);
            ITbDataContext tb = tbBuilder.CreateDataContext(zb, Path.Combine(AppHelper.AppTemporaryDir, Guid.NewGuid().ToString("N") + ".投标项目"));
            if (tb == null)
                throw new GenBidException("TB_CREATE_FAILED", "Bid data could not be created from the tender file.");

            FieldWriter.SetSummaryValue(tb.Configuration, PmsConsts.TokenTbr, options.Bidder);
            FieldWriter.EnsureSingTenderValue(tb.Configuration, PmsConsts.TokenTbr, options.Bidder);
            foreach (KeyValuePair<string, string> set in options.Sets)
            {
                FieldWriter.SetSummaryValue(tb.Configuration, set.Key, set.Value);
                FieldWriter.EnsureSingTenderValue(tb.Configuration, set.Key, set.Value);
            }

            try
            {
                new TgV5ApiSigner().Sign(options.BidPdf, options.SignedPdfOutput, options.SignRules, options.GetSignPin(),
                    string.IsNullOrWhiteSpace(options.SignCertSerial) ? options.SignCertFilter : options.SignCertSerial);
            }
            catch (Exception ex)
            {
                throw new GenBidException(ex.Message.IndexOf("VerifyPin", StringComparison.Ordinal) >= 0 ? "PIN_ERROR" : "SIGN_FAILED", ex.Message, ex);
            }

            BuildPreparer.PrepareSinglePdfBuild(tb, options.SignedPdfOutput);
            string output = OutputNameResolver.Resolve(tb, options.Output, options.OutputDir, options.BidPdf);
            if (!FormalPackager.Release(tb, output, options.Bidder, _baseDir))
                throw new GenBidException("BID_FILE_VERIFY_FAILED", "The released bid file did not verify: " + output);

            Logger.Info("Bid file generated: " + output);
            return new GenBidResult
            {
                Success = true,
                ProjectCode = FieldWriter.GetSummaryValueByToken(zb.Configuration, "ZB_Prj_ProjectCode"),
                ProjectName = FieldWriter.GetSummaryValueByToken(zb.Configuration, "ZB_Prj_ProjectName") ?? tb.ProjectName,
                SignedPdf = options.SignedPdfOutput,
                BidFile = output
            };
        }
    }
}
