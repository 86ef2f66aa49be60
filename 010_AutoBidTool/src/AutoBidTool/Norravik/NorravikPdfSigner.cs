using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace AutoBidTool.Norravik
{
    /// <summary>
    /// Signs the response PDFs with the project-bound certificate: B1 certificates through the local TGCtrlApi
    /// (NorravikTgCtrlPdfSigner), Timevale B certificates through AutoBidNorravikComHost.exe (sign-all).
    /// </summary>
    internal sealed class NorravikPdfSigner
    {
        private readonly string _baseDir;

        public NorravikPdfSigner(string baseDir)
        {
            _baseDir = baseDir;
        }

        public void SignAll(IList<string> pdfFiles, NorravikCaCertificate certificate, string pin, string watermark)
        {
            if (pdfFiles == null || pdfFiles.Count == 0) throw new NorravikBidException("sign", "YH_SIGN_FILES_MISSING", "没有需要签章的PDF。");
            if (certificate == null || string.IsNullOrWhiteSpace(certificate.OptionId)) throw new NorravikBidException("sign", "YH_CA_NOT_SELECTED", "缺少已通过项目绑定的CA容器。");
            if (string.IsNullOrWhiteSpace(pin)) throw new NorravikBidException("sign", "YH_CA_PIN_MISSING", "尚未配置 norravik_ca PIN。");
            if (string.Equals(certificate.CaType, "B1", StringComparison.OrdinalIgnoreCase))
            {
                new NorravikTgCtrlPdfSigner().SignAll(pdfFiles, certificate, pin, watermark);
                return;
            }

            string host = Path.Combine(_baseDir, "AutoBidNorravikComHost.exe");
            string pinVariable = "AUTOBID_YH_PIN_" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            string manifest = Path.Combine(Path.GetTempPath(), "autobid-yh-sign-" + Guid.NewGuid().ToString("N") + ".json");
            var files = pdfFiles.Select(path => (object)new Dictionary<string, object> { { "path", Path.GetFullPath(path) } }).ToArray();
            try
            {
                var values = new Dictionary<string, object>
                {
                    { "pin_env", pinVariable },
                    { "sof_dll", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "timevale", "天印签章PDF版", "TGSOFSignApi.dll") },
                    { "account", certificate.OptionId },
                    { "cert_serial", certificate.Serial ?? "" },
                    { "watermark", watermark ?? "" },
                    { "company_position", new Dictionary<string, object> { { "x", 100 }, { "y", 100 } } },
                    { "legal_position", new Dictionary<string, object> { { "x", 300 }, { "y", 100 } } },
                    { "files", files }
                };
                // The seal service follows the platform setting; unset, the host's own default (tsign.tseal.cn:80) stays.
                Uri sealService;
                if (Uri.TryCreate(NorravikEndpoints.Resolve("http://tsign.tseal.cn/"), UriKind.Absolute, out sealService) && sealService.Host != "tsign.tseal.cn")
                {
                    values["seal_server"] = sealService.Host;
                    values["seal_port"] = sealService.Port;
                }
                File.WriteAllText(manifest, NorravikValues.Json(values), new UTF8Encoding(false));
                NorravikLogger.Info("Timevale PDF signing started. files=" + files.Length + ", option=" + NorravikLogger.MaskIdentifier(certificate.OptionId));
                string output = NorravikProcessRunner.Run(host, "sign-all --manifest " + NorravikProcessRunner.Quote(manifest), _baseDir, 600000,
                    new Dictionary<string, string> { { pinVariable, pin } }) ?? "";
                if (output.IndexOf("YH_SIGN_ALL|DONE|files=" + files.Length, StringComparison.Ordinal) < 0)
                    throw new InvalidDataException("签章进程未返回完成标记。");
            }
            catch (NorravikBidException) { throw; }
            catch (Exception ex) { throw new NorravikBidException("sign", "YH_PDF_SIGN_FAILED", "余杭PDF签章失败：" + ex.Message, ex); }
            finally { try { if (File.Exists(manifest)) File.Delete(manifest); } catch { } }
        }
    }
}
