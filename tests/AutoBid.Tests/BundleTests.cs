using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using PMSFramework.Core;
using PMSFramework.Core.Root;
using ServiceContract.drarolia.Consts;
using ServiceContract.drarolia.Public;
using ServiceContract.drarolia.tb;
using ServiceContract.drarolia.zb;
using Xunit;

namespace AutoBid.Tests
{
    /// <summary>The bundles as a host starts them: one framework, the CA, tender and bid bundles started by their activators.</summary>
    internal static class BundleHost
    {
        private static readonly object Sync = new object();
        private static IBundleContext _context;

        public static string AppDir { get; private set; }

        public static IBundleContext Context
        {
            get
            {
                lock (Sync)
                {
                    if (_context == null)
                    {
                        AppDir = TestPaths.NewTempDir("bundles-app");
                        File.WriteAllText(Path.Combine(AppDir, "version.ini"), VersionIni);
                        Directory.CreateDirectory(Path.Combine(AppDir, "temporary", "tempfile"));
                        PmsConsts.ZbKey = "test-tender-key";
                        var context = new FrameworkFactory().CreateFramework().GetBundleContext();
                        new PMSCAService.BundleActivator().Start(context);
                        new PMSZBService.BundleActivator().Start(context);
                        new IxraDor.BundleActivator().Start(context);
                        _context = context;
                    }
                    // the host's folders (other tests may point these statics elsewhere)
                    AppHelper.AppDir = AppDir + Path.DirectorySeparatorChar;
                    AppHelper.AppversionPath = Path.Combine(AppDir, "version.ini");
                    AppHelper.AppTemporaryDir = Path.Combine(AppDir, "temporary");
                    AppHelper.AppTempCopeDir = Path.Combine(AppDir, "temporary", "tempfile");
                    return _context;
                }
            }
        }

        public const string VersionIni = "[softversion]\r\nareaname=test\r\nareano=330000\r\nversionno=1.0.0\r\n";

        public static T Service<T>()
        {
            return Context.GetService<T>(Context.GetServiceReference<T>());
        }

        /// <summary>A tender template folder as the tender tool keeps it.</summary>
        public static string TenderTemplate()
        {
            string dir = TestPaths.NewTempDir("zb-template");
            File.WriteAllText(Path.Combine(dir, "Configuration.xml"),
                "<Configuration version=\"1\" addversion=\"0\"><Summarys><SummaryTitle Token=\"zb\" Text=\"招标信息\"><SummaryItems>" +
                "<SummaryItem Token=\"ZB_Prj_ProjectName\" Text=\"工程名称\" Value=\"测试工程\" /></SummaryItems></SummaryTitle></Summarys></Configuration>");
            File.WriteAllText(Path.Combine(dir, "version.ini"), VersionIni);
            string eval = Directory.CreateDirectory(Path.Combine(dir, "Evaluation")).FullName;
            File.WriteAllText(Path.Combine(eval, "ReviewFlowRepository.xml"),
                "<ReviewFlowRepository><ReviewFlows><ReviewFlow flowid=\"1\" key=\"3\" text=\"综合评估法\" tokenref=\"zhpgf\" pattern=\"1\" defaultrwkey=\"none\" defaultflow=\"1\" /></ReviewFlows></ReviewFlowRepository>");
            File.WriteAllText(Path.Combine(eval, "ReviewMethodRepository.xml"), "<MethodRepository methodVersion=\"1\" />");
            File.WriteAllText(Path.Combine(eval, "ReviewRepository.xml"), "<ReviewRepository><Reviews /></ReviewRepository>");
            return dir;
        }

        /// <summary>A bid project file: the 7z archive of a bid project folder.</summary>
        public static string BidProjectFile(string bidder, string jmClass = "PMCA")
        {
            string dir = TestPaths.NewTempDir("tb-project");
            File.WriteAllText(Path.Combine(dir, "Configuration.xml"),
                "<Configuration version=\"1.0\" addversion=\"0\" prjguid=\"{" + Guid.NewGuid() + "}\"><Summarys><SummaryTitle Token=\"tb\" Text=\"投标信息\"><SummaryItems>" +
                "<SummaryItem Token=\"TB_Prj_Tbr\" Text=\"投标人\" Value=\"" + bidder + "\" /></SummaryItems></SummaryTitle></Summarys>" +
                "<Adds><Add Token=\"JM_Class\" Value=\"" + jmClass + "\" /></Adds></Configuration>");
            string file = Path.Combine(TestPaths.NewTempDir("tb-file"), "测试工程.投标项目");
            Assert.True(PMZip.PmZipUtils.Zip7Z(dir, file, "", 3));
            return file;
        }
    }

    [CollectionDefinition("Bundles", DisableParallelization = true)]
    public class BundleCollection
    {
    }

    [Collection("Bundles")]
    public class BundleTbTests
    {
        private const string Bidder = "测试建设有限公司";

        private static ITbDataContextBuilder Builder => BundleHost.Service<ITbDataContextBuilder>();

        [Fact]
        public void X1_opens_a_bid_project_file()
        {
            var context = Builder.CreateDataContext("", BundleHost.BidProjectFile(Bidder));

            Assert.NotNull(context);
            Assert.Equal(BidFileType.NoCreyptFile, context.BidFileType);
            var tbr = context.Configuration.Summarys.SummaryTitleList.Single(t => t.Token == "tb").SummaryItemList[0].SummaryItemList.Single();
            Assert.Equal(Bidder, tbr.Value);
        }

        /// <summary>Releases a bid: the build folder sealed with the PMCA service (or the CA key) and signed.</summary>
        private static string Release(out byte[] bidPdf, string bidder = Bidder, string jmClass = "PMCA", bool released = true)
        {
            var context = Builder.CreateDataContext("", BundleHost.BidProjectFile(bidder, jmClass));
            Assert.Equal(jmClass, context.Configuration.Adds.AddList.Single(a => a.Token == "JM_Class").Value);
            context.CopyConfiguration();
            bidPdf = new byte[16 * 1024];
            new Random(7).NextBytes(bidPdf);
            File.WriteAllBytes(Path.Combine(context.BuildPath, "投标文件.pdf"), bidPdf);
            context.BulidConfiguration.Attachments.AttachmentList.Add(new ServiceContract.drarolia.Attachment { Token = "投标文件", Value = "投标文件.pdf" });
            string output = Path.Combine(TestPaths.NewTempDir("tb-release"), "测试工程.投标文件");

            Assert.Equal(released, Builder.ReleaseBidFile(context, output));
            return output;
        }

        [Fact]
        public void X2_release_seals_and_signs_and_the_bid_file_opens_again()
        {
            string released = Release(out var bidPdf);

            Assert.Equal("%PMS-4.0%", Encoding.ASCII.GetString(File.ReadAllBytes(released), 0, 9));
            var reopened = Builder.CreateDataContext("", released);
            Assert.NotNull(reopened);
            Assert.Equal(BidFileType.CreyptFile, reopened.BidFileType);
            Assert.Equal(bidPdf, File.ReadAllBytes(Path.Combine(reopened.TemporaryPath, "投标文件.pdf")));
        }

        [Fact]
        public void X2_with_the_CA_key_the_bidder_must_be_the_certificate_company()
        {
            using (CaStandIn.TgCtrlAgent.Acquire())
            {
                string company = CaStandIn.TestKey.Open().Company;
                Release(out _, "另一家建设有限公司", "ESignCA", released: false);

                string sealedFile = Release(out var bidPdf, company, "ESignCA");
                var reopened = Builder.CreateDataContext("", sealedFile);
                Assert.NotNull(reopened);
                Assert.Equal(bidPdf, File.ReadAllBytes(Path.Combine(reopened.TemporaryPath, "投标文件.pdf")));
            }
        }

        [Fact]
        public void X1_refuses_a_bid_file_whose_signature_is_blank()
        {
            string released = Release(out _);
            byte[] bytes = File.ReadAllBytes(released);
            var header = ReadHeader(bytes);
            for (long i = header.SignInfo_v1.Position; i < header.SignInfo_v1.Position + header.SignInfo_v1.Size; i++)
                bytes[i] = (byte)' ';
            File.WriteAllBytes(released, bytes);

            Assert.Null(Builder.CreateDataContext("", released));
        }

        [Fact]
        public void X1_refuses_a_bid_file_whose_format_is_not_the_software_s()
        {
            string released = Release(out _), software = Path.Combine(BundleHost.AppDir, "version.ini");
            File.WriteAllText(software, BundleHost.VersionIni + "[tfileformat]\r\nversion=2\r\n");
            try
            {
                Assert.Null(Builder.CreateDataContext("", released));
            }
            finally { File.WriteAllText(software, BundleHost.VersionIni); }
        }

        [Fact]
        public void X1_refuses_files_that_are_no_bid_file()
        {
            string notAnArchive = Path.Combine(TestPaths.NewTempDir("tb-wrong"), "x.投标项目");
            File.WriteAllText(notAnArchive, "not a bid project");
            Assert.Null(Builder.CreateDataContext("", notAnArchive));

            string tender = Path.Combine(TestPaths.NewTempDir("tb-wrong"), "x.招标文件");
            File.WriteAllBytes(tender, File.ReadAllBytes(BundleTbTestsTender.ReleasedTender()));
            Assert.Null(Builder.CreateDataContext("", tender));
        }

        private static FileHeader ReadHeader(byte[] bytes)
        {
            int size = Marshal.SizeOf(typeof(FileHeader));
            var handle = GCHandle.Alloc(bytes.Skip(9).Take(size).ToArray(), GCHandleType.Pinned);
            try
            {
                return (FileHeader)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(FileHeader));
            }
            finally
            {
                handle.Free();
            }
        }
    }

    internal static class BundleTbTestsTender
    {
        private static IZbDataContextBuilder Builder => BundleHost.Service<IZbDataContextBuilder>();

        /// <summary>A tender released with the fixed password (ZbNeedJm=1).</summary>
        public static string ReleasedTender()
        {
            string dir = TestPaths.NewTempDir("zb-release");
            var context = Builder.CreateDataContext(BundleHost.TenderTemplate(), Path.Combine(dir, "测试工程.招标项目"));
            context.BidFileType = BidFileType.ZbV3;
            File.WriteAllText(Path.Combine(context.BuildPath, "Config.ini"), "[Encrypt]\r\nZbNeedJm=1\r\n");
            File.WriteAllText(Path.Combine(context.BuildPath, "version.ini"), BundleHost.VersionIni);
            string released = Path.Combine(dir, "测试工程.招标文件");
            Assert.True(Builder.ReleaseBidFile(context, released));
            return released;
        }
    }

    [Collection("Bundles")]
    public class BundleZbTests
    {
        private static IZbDataContextBuilder Builder => BundleHost.Service<IZbDataContextBuilder>();

        [Fact]
        public void Z2_new_tender_project_is_saved_and_opens_again()
        {
            string file = Path.Combine(TestPaths.NewTempDir("zb-save"), "测试工程.招标项目");
            var context = Builder.CreateDataContext(BundleHost.TenderTemplate(), file);

            Assert.True(Builder.SaveDataContext(context));
            Assert.Equal(PackFileType.FtZbprj, Builder.GetFileType(file));
            var reopened = Builder.CreateDataContext(file, Builder.GetFileType(file));
            Assert.NotNull(reopened);
            Assert.Equal(context.Configuration.PrjGuid, reopened.Configuration.PrjGuid);
        }

        [Fact]
        public void Z1_opens_a_released_tender_file_with_the_configured_key()
        {
            string released = BundleTbTestsTender.ReleasedTender();

            var context = Builder.CreateDataContext(released, Builder.GetFileType(released));
            Assert.NotNull(context);
            Assert.Equal("测试工程", context.Configuration.Summarys.SummaryTitleList[0].SummaryItemList[0].SummaryItemList[0].Value);
        }

        [Fact]
        public void Z1_refuses_a_tender_file_sealed_with_another_key()
        {
            string released = BundleTbTestsTender.ReleasedTender();
            string key = PmsConsts.ZbKey;
            PmsConsts.ZbKey = "another-key";
            try
            {
                Assert.Null(Builder.CreateDataContext(released, Builder.GetFileType(released)));
            }
            finally
            {
                PmsConsts.ZbKey = key;
            }
        }

        [Fact]
        public void Z1_file_type_of_a_file_without_the_sealed_header_is_unknown()
        {
            string file = Path.Combine(TestPaths.NewTempDir("zb-wrong"), "x.招标文件");
            File.WriteAllText(file, "plain text");
            Assert.Equal(PackFileType.FtUnkonw, Builder.GetFileType(file));
        }
    }
}
