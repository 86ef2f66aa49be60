using System;
using System.IO;
using System.Linq;
using System.Text;
using ServiceContract.drarolia;
using ServiceContract.drarolia.Public;
using ServiceContract.drarolia.zb.Review;
using Xunit;

namespace AutoBid.Tests
{
    /// <summary>F3: load and save the project configuration XML files as the data contexts do.</summary>
    [Collection("ServiceContract")]
    public class ServiceContractConfigTests : IDisposable
    {
        private readonly string _dir = TestPaths.NewTempDir("svcconfig");

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch { }
        }

        [Fact]
        public void Configuration_xml_saves_and_loads_back()
        {
            var cfg = new Configuration { Version = "3.1", PrjGuid = "{G-1}", TbGuid = "T-9" };
            var dir = new FileDirectory { Token = "bus", Text = "商务标" };
            var nodes = new Nodes();
            nodes.NodeList.Add(new Node { Token = "tbh", Ref = "r1", Offset = 2 });
            dir.NodesList.Add(nodes);
            cfg.FileDirectorys.DirectoryList.Add(dir);
            cfg.Attachments.AttachmentList.Add(new Attachment { Token = "pdf", Value = "投标函.pdf", FileHash = "AB12" });
            cfg.SingTenders.SingTenderList.Add(new SingTender { Token = "price", Value = "100.5" });
            string path = Path.Combine(_dir, "Configuration.xml");

            XmlSerializerHelper.XmlSerializeToFile(cfg, path, Encoding.UTF8);
            var back = XmlSerializerHelper.XmlDeserializeFromFile<Configuration>(path, Encoding.UTF8, true);

            Assert.Equal("3.1", back.Version);
            Assert.Equal("{G-1}", back.PrjGuid);
            Assert.Equal("商务标", back.FileDirectorys.DirectoryList.Single().Text);
            Assert.Equal(2, back.FileDirectorys.DirectoryList[0].NodesList[0].NodeList[0].Offset);
            Assert.Equal("投标函.pdf", back.Attachments.AttachmentList.Single().Value);
            Assert.Equal("TzbAttachment", back.Attachments.AttachmentList[0].DisplayName);
            Assert.Equal("100.5", back.SingTenders.SingTenderList.Single().Value);
        }

        [Fact]
        public void Review_flow_repository_loads_changes_and_saves()
        {
            string path = Path.Combine(_dir, "ReviewFlowRepository.xml");
            File.WriteAllText(path,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ReviewFlowRepository><ReviewFlows>" +
                "<ReviewFlow flowid=\"f1\" key=\"1\" text=\"综合评估法\" tokenref=\"zhpg\" pattern=\"2\" />" +
                "<ReviewFlow flowid=\"f2\" key=\"2\" text=\"经评审的最低投标价法\" tokenref=\"zdj\" pattern=\"1\" />" +
                "</ReviewFlows></ReviewFlowRepository>", new UTF8Encoding(false));

            var manager = new ReviewFlowRepositoryManager(path);
            Assert.Equal(2, manager.GetReviewFlowRepository().Reviewflows.RflowList.Count);
            var first = manager.GetFirstReviewFlow();
            Assert.Equal("综合评估法", first.Text);
            Assert.Equal(2, first.Pattern);
            first.Text = "综合评分法";
            manager.SaveData();

            var again = new ReviewFlowRepositoryManager(path);
            Assert.Equal("综合评分法", again.GetFirstReviewFlow().Text);
            Assert.Equal("zdj", again.GetReviewFlowRepository().Reviewflows.RflowList[1].Tokenref);
        }

        [Fact]
        public void Selection_config_keeps_its_choices_and_preview_items_through_its_manager()
        {
            string path = Path.Combine(_dir, "TjConfig.xml");
            File.WriteAllText(path,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<TjConfig>" +
                "<TjDataFile TjInfoItem=\"资格\" TjMethodSelected=\"1\"><TbzcSelectedItems ScoreItemText=\"业绩\" ScoreItemToken=\"yj\" /></TjDataFile>" +
                "<PreViewPdf><PreViewPdfItem Token=\"tbh\" ViewItem=\"2\" /></PreViewPdf></TjConfig>", new UTF8Encoding(false));

            var manager = new ServiceContract.drarolia.BidTbzc.TbzcChoseDataManager(path);
            var data = manager.GetCreatSignChoseData();
            Assert.Equal("yj", data.TjDataFile.Single().TbzcSelectedItems.Single().ScoreItemToken);
            Assert.True(manager.SaveTjInfoFile(data));

            var again = new ServiceContract.drarolia.BidTbzc.TbzcChoseDataManager(path).GetCreatSignChoseData();
            Assert.Equal("资格", again.TjDataFile.Single().TjInfoItem);
            Assert.Equal(2, again.PreViewPdf.Single().PreViewItem.Single().ViewItem);
        }
    }
}
