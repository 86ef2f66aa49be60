using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using PMSFramework.Core;
using ServiceContract.drarolia.Consts;
using ServiceContract.drarolia.Public;
using ServiceContract.drarolia.tb;
using ServiceContract.drarolia.zb;

namespace AutoBidValtatoCli
{
    /// <summary>
    /// The engine's modes: seal a PDF only, inspect a response file, a build archive or a tender file, or make a response
    /// from a tender file and one PDF (formal: watermarked, optionally sealed, encrypted and signed; otherwise a non-formal project).
    /// Returns the artifact (output file or report).
    /// </summary>
    internal static class Workflow
    {
        public static string Run(CliOptions options)
        {
            if (options.SignPdfOnly)
                return Logger.Stage("sign-pdf-only", () => SignPdfOnly(options));
            if (!string.IsNullOrEmpty(options.ResponseFile))
                return Logger.Stage("inspect-response", () => ResponseInspector.Run(FrameworkBootstrap.Start(), options.ResponseFile, options.InspectDirectory,
                    options.PreferredCertSerial, options.PreferredCertPublicKeySha256, options.OAuthInventoryPublicKeySha256s));
            if (!string.IsNullOrEmpty(options.BuildArchive))
                return Logger.Stage("inspect-build", () => BuildInspector.Run(options.BuildArchive, options.InspectDirectory));
            if (!string.IsNullOrEmpty(options.InspectDirectory))
                return Logger.Stage("inspect-tender", () => TenderInspector.Run(FrameworkBootstrap.Start(), options.TenderFile, options.InspectDirectory));
            return FromTender(options);
        }

        private static string SignPdfOnly(CliOptions options)
        {
            var certificate = SelectCertificate(options);
            var output = options.Output ?? Path.Combine(options.OutputDirectory ?? Path.GetDirectoryName(options.BidPdf),
                Path.GetFileNameWithoutExtension(options.BidPdf) + ".signed.pdf");
            return HeadlessPdfSigner.Sign(options.BidPdf, output, certificate, CaPinStore.Load(), options);
        }

        private static string FromTender(CliOptions options)
        {
            IBundleContext framework = FrameworkBootstrap.Start();
            var zbBuilder = Require(FrameworkBootstrap.Get<IZbDataContextBuilder>(framework), "IZbDataContextBuilder");
            var tbBuilder = Require(FrameworkBootstrap.Get<ITbDataContextBuilder>(framework), "ITbDataContextBuilder");
            var context = Logger.Stage("open-tender", () =>
            {
                var type = zbBuilder.GetFileType(options.TenderFile);
                var zb = zbBuilder.CreateDataContext(options.TenderFile, type);
                if (zb == null) throw new InvalidDataException("原软件无法打开该交易文件（类型=" + type + "）：" + options.TenderFile);
                var project = Path.Combine(AppHelper.AppTemporaryDir, Guid.NewGuid().ToString("N") + ".响应项目");
                var tb = tbBuilder.CreateDataContext(zb, project);
                if (tb == null) throw new InvalidOperationException("无法由交易文件创建响应工程：" + options.TenderFile);
                return tb;
            });

            FieldWriter.Set(context.Configuration, PmsConsts.TokenTbr, options.Bidder);
            foreach (var set in options.Sets)
            {
                if (!FieldWriter.Set(context.Configuration, set.Key, set.Value))
                    Logger.Warn("Field not in the response template: " + set.Key);
            }
            FieldWriter.Set(context.Configuration, PmsConsts.TokenHardWareInfo, HardwareInfo());
            ClientIntegrityValidator.ValidateInputFields(context.Configuration);

            if (!options.Formal)
            {
                var project = OutputNameResolver.Project(options, context);
                BuildPreparer.Prepare(context, options.BidPdf);
                ClientIntegrityValidator.ValidateBeforePackaging(context);
                if (!ProjectPackager.SaveBuildAsNonFormalProject(context, project))
                    throw new InvalidDataException("非正式响应项目保存失败：" + project);
                return project;
            }

            var certificate = SelectCertificate(options);
            var output = OutputNameResolver.Formal(options, context);
            var work = Path.Combine(AppHelper.AppTemporaryDir, "pdf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            try
            {
                var pdf = PdfWatermarker.Apply(options.BidPdf, Path.Combine(work, "watermarked.pdf"), context.Configuration.TbGuid);
                if (options.AutoSeal)
                {
                    string pin = CaPinStore.Load();
                    try { pdf = HeadlessPdfSigner.Sign(pdf, Path.Combine(work, "sealed.pdf"), certificate, pin, options); }
                    finally { pin = null; }
                }
                BuildPreparer.Prepare(context, pdf);
                ClientIntegrityValidator.ValidateBeforePackaging(context);
                var released = Logger.Stage("formal-release", () => FormalPackager.Release(context, output, options.Bidder, certificate));
                if (!released || !File.Exists(output))
                    throw new InvalidDataException("正式响应文件封装或回读验签失败：" + output);
                return output;
            }
            finally
            {
                try { Directory.Delete(work, true); } catch { }
            }
        }

        private static ESignResult SelectCertificate(CliOptions options)
        {
            return ESignBridge.Select(options.CreditCode, options.Bidder, options.PreferredCertSerial,
                options.PreferredCertPublicKeySha256, options.OAuthInventoryPublicKeySha256s);
        }

        /// <summary>The client's hardware line: network address; machine; processor; system (unknown where not readable).</summary>
        private static string HardwareInfo()
        {
            string mac = "unknown";
            try
            {
                var nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && n.GetPhysicalAddress().GetAddressBytes().Length == 6);
                if (nic != null) mac = string.Join("-", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
            }
            catch (Exception ex) { Logger.Warn("Network address unavailable: " + ex.Message); }
            string processor = Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER");
            return mac + ";" + FieldOrUnknown(Environment.MachineName) + ";" + FieldOrUnknown(processor) + ";" + FieldOrUnknown(Environment.OSVersion.VersionString);
        }

        private static string FieldOrUnknown(string value) { return string.IsNullOrWhiteSpace(value) ? "unknown" : value.Replace(";", ","); }

        private static T Require<T>(T service, string name) where T : class
        {
            if (service == null) throw new InvalidOperationException(name + " 服务未注册。");
            return service;
        }
    }
}
