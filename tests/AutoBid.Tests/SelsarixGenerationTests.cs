using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using AutoBidShared;
using AutoBidTool.Selsarix;
using Xunit;

namespace AutoBid.Tests
{
    /// <summary>
    /// W13 gen_pdf_bid as the worker's handler calls it: SelsarixBidGenerator.Generate logs in, downloads the tender,
    /// picks the quote and the manager, fills the built-in templates, converts (LibreOffice), watermarks and signs
    ///, signs through the CA agent stand-in and builds the three response files.
    /// </summary>
    [Collection("TgDevice")]
    public sealed class SelsarixGenerationTests : IDisposable
    {
        private readonly string _dir = TestPaths.NewTempDir("selsarix-gen");
        private readonly IDisposable _agent = CaStandIn.TgCtrlAgent.Acquire();
        private readonly CaStandIn.TestKey _key = CaStandIn.TestKey.Open();
        private readonly Process _server;
        private readonly string _tender;
        private readonly HttpListener _oss = new HttpListener();
        private readonly string _licenceUrl;

        public SelsarixGenerationTests()
        {
            ProductFilesBesideTheTests();
            _licenceUrl = ServeLicence(_oss);
            _tender = SelsarixPlatformTests.TenderZip(_dir, null, TenderEntries(_key));
            _server = SelsarixPlatformTests.StartServer(_dir, SelsarixPlatformTests.Registry(_key, _tender, new[]
            {
                new Dictionary<string, object> { { "org_code", _key.OrgCode }, { "id", "P1" }, { "xm", "李经理" }, { "zjh", "330102198001011234" }, { "sjh", "13900000002" }, { "lx", "xmfzr" }, { "zt", "" } },
                new Dictionary<string, object> { { "org_code", _key.OrgCode }, { "id", "P2" }, { "xm", "王经理" }, { "zjh", "330102198001015678" }, { "sjh", "13900000003" }, { "lx", "xmfzr" }, { "zt", "在建" } }
            }));
            Directory.CreateDirectory(Path.Combine(_dir, "SelsarixTemplates", "tbwj_zc"));
            Template("投标文件封面.docx", "{{gcmc}}", "投标人：{{tbrmc}}", "{{year}}年{{month}}月{{day}}日");
            Template("投标函.docx", "致：{{zbrmc}}", "投标报价：{{xx}} 元（大写：{{dx}}）", "项目负责人：{{xmjl}} {{sfzh}}", "备注：{{bz}}");
            new RegionalCaCredentialStore(RuntimePaths.GetDataDirectory(_dir)).SavePin("selsarix_ca", "123456");
        }

        public void Dispose()
        {
            SelsarixPlatformTests.StopServer(_server);
            _oss.Close();
            _agent.Dispose();
            try { Directory.Delete(_dir, true); } catch { }
        }

        [Fact]
        public void Generate_BuildsTheThreeSignedResponseFiles()
        {
            string output = Path.Combine(_dir, "artifacts");
            bool? participated = null;
            SelsarixGenerationResult result = new SelsarixBidGenerator(_dir).Generate(Payload(_key, _licenceUrl, output), "gen-1", changed => participated = changed);

            Assert.True(participated);
            Assert.Equal(Section, result.SectionId, StringComparer.OrdinalIgnoreCase);
            Assert.InRange(result.Quote, 950000m, 970000m);
            Assert.Equal(result.Quote.ToString("0"), ReadQuoteFile(output));
            foreach (string path in new[] { result.EditablePath, result.RescuePath, result.FormalPath, result.ValidationReportPath, result.TenderPath })
                Assert.True(File.Exists(path), path);
            using (var editable = ZipFile.OpenRead(result.EditablePath))
            {
                var pdfs = editable.Entries.Where(entry => Regex.IsMatch(entry.FullName, "^tb/[014]/[0-9a-f]{32}\\.pdf$")).ToList();
                Assert.Equal(3, pdfs.Count);
                Assert.Single(editable.Entries, entry => entry.FullName.StartsWith("import/", StringComparison.Ordinal));
                using (var reader = new StreamReader(editable.GetEntry("tb/采购清单报价.xml").Open()))
                    Assert.Contains("李经理", reader.ReadToEnd());
                foreach (var pdf in pdfs)
                    using (var stream = new MemoryStream())
                    {
                        pdf.Open().CopyTo(stream);
                        int expected = pdf.FullName.StartsWith("tb/0/", StringComparison.Ordinal) ? 2 : 1;
                        Assert.Equal(expected, Regex.Matches(Encoding.GetEncoding(28591).GetString(stream.ToArray()), "/ByteRange").Count);
                    }
            }
            string tail = File.ReadAllText(result.FormalPath, Encoding.GetEncoding(28591)).Split('\n').Last();
            Assert.Matches("^<JMMW>.*</JMMW><bh>LP-BD-01</bh>.*<QYDM>" + _key.OrgCode + "</QYDM>.*</CERTINFO>$", tail);
            Assert.False(Directory.Exists(Path.Combine(_dir, "mqtt_tasks", "task_T1", "selsarix_work")) && Directory.GetDirectories(Path.Combine(_dir, "mqtt_tasks", "task_T1", "selsarix_work")).Length > 0);
        }

        private const string Section = SelsarixPlatformTests.Section;

        internal static Dictionary<string, object> Payload(CaStandIn.TestKey key, string licenceUrl, string output)
        {
            return new Dictionary<string, object>
            {
                { "task_id", "T1" }, { "output_dir", output },
                { "bid_data", new Dictionary<string, object>
                {
                    { "company", new Dictionary<string, object> { { "company_name", key.Company }, { "unified_social_credit_code", key.OrgCode },
                        { "business_license", new Dictionary<string, object> { { "oss_path", licenceUrl }, { "cert_name", "营业执照副本.png" } } } } },
                    { "project_info", new Dictionary<string, object> { { "source_project_id", "LP-0001" }, { "quote_method", "maximum_discount" }, { "maximum_discount_rate_min", "3" }, { "maximum_discount_rate_max", "5" } } },
                    { "personnel", new Dictionary<string, object>
                    {
                        { "project_manager", new object[] { new Dictionary<string, object> { { "name", "李经理" }, { "id_number", "330102198001011234" } }, new Dictionary<string, object> { { "name", "王经理" }, { "id_number", "330102198001015678" } } } },
                        { "bid_opening_contacts", new object[] { new Dictionary<string, object> { { "name", "张三" }, { "phone", "13800000001" } } } }
                    } }
                } }
            };
        }

        /// <summary>The task's licence image, served on this machine as its storage would serve it.</summary>
        internal static string ServeLicence(HttpListener listener)
        {
            byte[] png;
            using (var image = new System.Drawing.Bitmap(300, 200))
            using (var stream = new MemoryStream())
            {
                using (var graphics = System.Drawing.Graphics.FromImage(image)) graphics.Clear(System.Drawing.Color.SteelBlue);
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                png = stream.ToArray();
            }
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            listener.BeginGetContext(delegate(IAsyncResult ar)
            {
                try
                {
                    var context = listener.EndGetContext(ar);
                    context.Response.ContentType = "image/png";
                    context.Response.OutputStream.Write(png, 0, png.Length);
                    context.Response.Close();
                }
                catch (Exception) { }
            }, null);
            return "http://127.0.0.1:" + port + "/licence/" + Guid.NewGuid().ToString("N") + ".png";
        }

        private static string ReadQuoteFile(string output)
        {
            return Regex.Match(File.ReadAllText(Path.Combine(output, "quote-selection.json")), "\"amount\":\"([0-9]+)").Groups[1].Value;
        }

        private void Template(string name, params string[] lines)
        {
            var document = new Aspose.Words.Document();
            var builder = new Aspose.Words.DocumentBuilder(document);
            foreach (string line in lines) builder.Writeln(line);
            document.Save(Path.Combine(_dir, "SelsarixTemplates", "tbwj_zc", name), Aspose.Words.SaveFormat.Docx);
        }

        /// <summary>The tender's XML members: section (with the tender-side and trading-center encryption certificates), project, fields, the two documents, budget.</summary>
        internal static IDictionary<string, byte[]> TenderEntries(CaStandIn.TestKey key)
        {
            Func<string, byte[]> utf8 = text => Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + text);
            string cert = key.EncCertB64;
            return new Dictionary<string, byte[]>
            {
                { "标段信息.xml", utf8("<bdxx><FCZBXMMC>临平测试道路改造工程</FCZBXMMC><FCBDMC>一标段</FCBDMC><FCBDBH>LP-BD-01</FCBDBH><FCZBRMC>临平测试建设单位</FCZBRMC><FCGQ>180日历天</FCGQ><FCZLYQ>合格</FCZLYQ><FCZBLX>施工</FCZBLX><FGBDID>" + Section +
                    "</FGBDID><zbrcatype>B</zbrcatype><encryptcert>" + cert + "</encryptcert><jyzxencryptcert>{\"JYZX1\":\"" + cert + "\"}</jyzxencryptcert><jyzxcatype>{\"JYZX1\":\"B\"}</jyzxcatype></bdxx>") },
                { "项目信息.xml", utf8("<xmxx><zblx>施工</zblx><bdId>" + Section + "</bdId></xmxx>") },
                { "采购参数.xml", utf8("<list><row><sxdm>gcmc</sxdm><sxmc>项目名称</sxmc><sxlx>text</sxlx><tbkxg>0</tbkxg><srz></srz></row><row><sxdm>tb</sxdm><sxmc>投标报价</sxmc><sxlx>money</sxlx><tbkxg>1</tbkxg><srz></srz></row>" +
                    "<row><sxdm>gq</sxdm><sxmc>工期</sxmc><sxlx>gqyq</sxlx><tbkxg>0</tbkxg><srz></srz></row><row><sxdm>xmjl</sxdm><sxmc>项目负责人</sxmc><sxlx>text</sxlx><tbkxg>1</tbkxg><srz></srz></row></list>") },
                { "采购清单.xml", utf8("<list><row><sxdm>gcmc</sxdm><srz>临平测试道路改造工程</srz></row></list>") },
                { "func.xml", utf8("<func><item name=\"投标文件封面\" lx=\"0\" itemtype=\"editfile\"/><item name=\"投标函\" lx=\"1\" itemtype=\"editfile\"/><item name=\"营业执照\" lx=\"4\" itemtype=\"editfile\"/><item name=\"招标文件正文\" lx=\"5\" itemtype=\"editfile\"/></func>") },
                { "评标办法参数.xml", utf8("<list><row><csdm>ysshj</csdm><mrz>1000000</mrz></row></list>") }
            };
        }

        /// <summary>
        /// What the product folder holds and the generation finds beside its own assembly (the tests' folder here): the
        /// TG COM host with the SOF device stand-in, and Fonts/simsun.ttc (a collection made from a DejaVu font).
        /// </summary>
        internal static void ProductFilesBesideTheTests()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string name in new[] { "AutoBidTgComHost.exe", "AutoBidTgComHost.exe.config" })
                File.Copy(Path.Combine(TestPaths.ProductDir, name), Path.Combine(bin, name), true);
            string device = Path.Combine(TestPaths.ProductDir, "timevale");
            foreach (string file in Directory.GetFiles(device, "*", SearchOption.AllDirectories).Where(path => !path.EndsWith("device.txt", StringComparison.Ordinal)))
            {
                string target = Path.Combine(bin, "timevale", file.Substring(device.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            string font = Path.Combine(bin, "Fonts", "simsun.ttc");
            if (File.Exists(font)) return;
            Directory.CreateDirectory(Path.GetDirectoryName(font));
            byte[] ttf = File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf");
            int tables = (ttf[4] << 8) | ttf[5];
            for (int index = 0; index < tables; index++)
            {
                int at = 12 + index * 16 + 8;
                uint offset = (uint)(ttf[at] << 24 | ttf[at + 1] << 16 | ttf[at + 2] << 8 | ttf[at + 3]) + 16;
                ttf[at] = (byte)(offset >> 24); ttf[at + 1] = (byte)(offset >> 16); ttf[at + 2] = (byte)(offset >> 8); ttf[at + 3] = (byte)offset;
            }
            File.WriteAllBytes(font, new byte[] { 0x74, 0x74, 0x63, 0x66, 0, 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 16 }.Concat(ttf).ToArray());
        }
    }
}
