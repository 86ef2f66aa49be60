using System;
using System.Collections.Generic;
using System.IO;
using PMSFramework.Core;
using ServiceContract.drarolia;
using ServiceContract.drarolia.Consts;
using ServiceContract.drarolia.Public;
using ServiceContract.drarolia.tb;
using ServiceContract.drarolia.zb;

namespace AutoBidBrareliaCli
{
    /// <summary>
    /// The three bid-file jobs of the CLI: inspect a bid file, build a bid file from a project or a
    /// tender file plus one PDF, and sign a PDF only. The bundles (PMSCAService, PMSZBService, IxraDor)
    /// open and seal the files; PDF seals go through the tg-v5-api signing engine.
    /// </summary>
    internal sealed class BidWorkflow
    {
        private readonly string _baseDir;

        public BidWorkflow(string baseDir)
        {
            _baseDir = baseDir;
        }

        public int RunInspect(CliOptions options)
        {
            IBundleContext context = FrameworkBootstrap.CreateContextWithServices();
            ITbDataContextBuilder builder = RequireService<ITbDataContextBuilder>(context);
            string report = BidInspector.Inspect(_baseDir, builder, options.InspectBid, options.GetInspectOutputDirectory());
            Console.WriteLine("Report  : " + report);
            return 0;
        }

        public int RunSignOnly(CliOptions options)
        {
            SignPdf(options, options.BidPdf, options.SignedPdfOutput);
            Console.WriteLine("Signed  : " + options.SignedPdfOutput);
            return 0;
        }

        public int RunBidBuild(CliOptions options)
        {
            IBundleContext context = FrameworkBootstrap.CreateContextWithServices();
            ITbDataContextBuilder tbBuilder = RequireService<ITbDataContextBuilder>(context);
            ITbDataContext dataContext = OpenTbContext(context, tbBuilder, options);

            if (!string.IsNullOrWhiteSpace(options.Bidder))
            {
                FieldWriter.SetSummaryValue(dataContext.Configuration, PmsConsts.TokenTbr, options.Bidder);
                FieldWriter.EnsureSingTenderValue(dataContext.Configuration, PmsConsts.TokenTbr, options.Bidder);
                Logger.Info("Bidder set: " + options.Bidder);
            }
            foreach (KeyValuePair<string, string> set in options.Sets)
            {
                FieldWriter.SetSummaryValue(dataContext.Configuration, set.Key, set.Value);
                FieldWriter.EnsureSingTenderValue(dataContext.Configuration, set.Key, set.Value);
                Logger.Info("Field set: " + set.Key);
            }

            if (options.BidPdf != null)
            {
                string pdf = options.BidPdf;
                if (options.SignRules.Count > 0)
                {
                    string signed = options.SignedPdfOutput ?? Path.Combine(AppHelper.AppTemporaryDir, Guid.NewGuid().ToString("N") + ".pdf");
                    SignPdf(options, pdf, signed);
                    pdf = signed;
                }
                AutoBidTool.Brarelia.BuildPreparer.PrepareSinglePdfBuild(dataContext, pdf);
            }

            string output = OutputNameResolver.Resolve(dataContext, options.Output, options.OutputDir, options.BidPdf ?? options.Project ?? options.ZbFile ?? options.ZbDir);
            dataContext.FileName = output;
            Logger.Info("Releasing bid file: " + output);
            if (!tbBuilder.ReleaseBidFile(dataContext, output) || !File.Exists(output))
            {
                Logger.Error("ReleaseBidFile failed: " + output);
                Console.Error.WriteLine("Bid file release failed. Check the CA key and that --bidder matches the certificate company.");
                return 1;
            }
            Console.WriteLine("Output  : " + output);
            Logger.Info("Bid file written: " + output);
            return 0;
        }

        private static ITbDataContext OpenTbContext(IBundleContext context, ITbDataContextBuilder tbBuilder, CliOptions options)
        {
            if (options.Project != null)
            {
                Logger.Info("Opening TB project: " + options.Project);
                ITbDataContext project = tbBuilder.CreateDataContext("", options.Project);
                if (project == null)
                    throw new InvalidOperationException("Open project file failed: " + options.Project);
                return project;
            }

            IZbDataContextBuilder zbBuilder = RequireService<IZbDataContextBuilder>(context);
            IZbDataContext zb;
            string source;
            if (options.ZbFile != null)
            {
                source = options.ZbFile;
                PackFileType type = zbBuilder.GetFileType(options.ZbFile);
                Logger.Info("Opening ZB file: " + options.ZbFile + ", Type=" + type);
                zb = zbBuilder.CreateDataContext(options.ZbFile, type);
            }
            else if (options.ZbDir != null)
            {
                source = options.ZbDir;
                Logger.Info("Opening ZB directory: " + options.ZbDir);
                zb = zbBuilder.CreateDataContext(options.ZbDir);
            }
            else
            {
                throw new ArgumentException("--project, --zb-file or --zb-dir is required.");
            }
            if (zb == null)
                throw new InvalidOperationException("Open ZB file failed. It is not a tender file or its version is not supported: " + source);

            string projectFile = Path.Combine(AppHelper.AppTemporaryDir, Guid.NewGuid().ToString("N") + ".投标项目");
            ITbDataContext tb = tbBuilder.CreateDataContext(zb, projectFile);
            if (tb == null)
                throw new InvalidOperationException("TB context creation returned null for: " + source);
            Logger.Info("TB context created. TemporaryPath=" + tb.TemporaryPath);
            return tb;
        }

        private static void SignPdf(CliOptions options, string sourcePdf, string signedPdf)
        {
            if (!string.Equals(options.SignEngine, "tg-v5-api", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Unsupported --sign-engine: " + options.SignEngine);
            if (options.SignRules.Count == 0)
                throw new ArgumentException("--sign-rule or --sign-keyword is required for signing.");
            new TgV5ApiSigner().Sign(sourcePdf, signedPdf, options.SignRules, options.GetSignPin(), options.SignCertFilter ?? options.Bidder);
        }

        private static T RequireService<T>(IBundleContext context) where T : class
        {
            T service = FrameworkBootstrap.GetService<T>(context);
            if (service == null)
                throw new InvalidOperationException(typeof(T).Name + " service is not registered.");
            return service;
        }
    }
}
