using System;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Checksum;
using ServiceContract.drarolia.Consts;
using ServiceContract.drarolia.Public;
using Xunit;

namespace AutoBid.Tests
{
    /// <summary>F1/F2: seal a file with FileDoc the way the bid packagers do, and open it again.</summary>
    [Collection("ServiceContract")]
    public class ServiceContractFileDocTests : IDisposable
    {
        private readonly string _dir = TestPaths.NewTempDir("filedoc");

        public void Dispose()
        {
            PmsConsts.ValidationInfo["CaSn"] = "";
            try { Directory.Delete(_dir, true); } catch { }
        }

        private string MakePayload(int size)
        {
            var path = Path.Combine(_dir, "payload.bin");
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i * 7 + 3)).ToArray());
            return path;
        }

        [Fact]
        public void Seal_then_open_gives_back_payload_bidder_ca_serial_and_crc()
        {
            string payload = MakePayload(5000);
            string encrypted = Path.Combine(_dir, "enc.tmp"), sealedFile = Path.Combine(_dir, "bid.tbf");
            string key = Guid.NewGuid().ToString("N");
            PmsConsts.ValidationInfo["CaSn"] = "SN-0042";
            var header = new FileHeader
            {
                FileStatus_v1 = 4, token_v1 = FileDoc.CodeBytes(key, 39), FileMajorVer_v1 = 1, FileType_v1 = 4,
                PrjGuid_v3 = FileDoc.CodeBytes("prj-guid", 39), PrjVersion_v3 = FileDoc.CodeBytes("1.0", 11),
                JM_Class_v2 = FileDoc.CodeBytes("PMCA", 21)
            };
            using (var doc = new FileDoc { FileHead = header, Bidder = "测试投标单位", EncryptKey = "ENC-KEY", SourceKey = key })
            {
                Assert.True(doc.EncryptFile(payload, encrypted));
                using (var data = new FileStream(encrypted, FileMode.Open, FileAccess.Read))
                {
                    doc.DataStream = data;
                    doc.SignData = "SIGNATURE";
                    Assert.True(doc.SaveToFile(sealedFile));
                }
            }
            PmsConsts.CaSnValue = null;

            using (var reader = new FileDoc())
            {
                BidFileInfor info;
                Assert.True(reader.LoadFromFile(sealedFile, out info));
                Assert.Equal(FileStatus.CS_FS_OK, info.FileStatus);
                Assert.Equal("PMCA", info.FileCryptType);
                Assert.Equal("ENC-KEY", info.EncryptData);
                Assert.Equal("SIGNATURE", info.SignData);
                Assert.Equal("SN-0042", PmsConsts.CaSnValue);

                // the bidder name stands DES-hex encoded right after the sign string, the CRC32 of all before it follows
                byte[] all = File.ReadAllBytes(sealedFile);
                int bidderPos = Encoding.Default.GetBytes(FileDoc.CFileHead).Length + System.Runtime.InteropServices.Marshal.SizeOf(typeof(FileHeader))
                                + (int)new FileInfo(encrypted).Length + "ENC-KEY".Length + "SIGNATURE".Length;
                int bidderLen = DESEncrypt.DesEncryptHex("测试投标单位").Length;
                Assert.Equal("测试投标单位", DESEncrypt.DesDecrypt(Encoding.Default.GetString(all, bidderPos, bidderLen)).TrimEnd('\0'));
                var crc = new Crc32();
                crc.Update(new ArraySegment<byte>(all, 0, bidderPos + bidderLen));
                Assert.Equal((int)(uint)crc.Value, info.FileCrc);

                string plain = Path.Combine(_dir, "plain.bin");
                Assert.True(FileDoc.DescryptFile(info.FileName, key, plain));
                byte[] original = File.ReadAllBytes(payload), back = File.ReadAllBytes(plain);
                Assert.Equal(original, back);
            }
        }

        [Fact]
        public void Pack_without_bidder_then_type_and_unpack_restore_the_file_and_its_tail()
        {
            string file = MakePayload(300);
            byte[] original = File.ReadAllBytes(file);
            PmsConsts.ValidationInfo["CaSn"] = "SN-PACK";
            Assert.True(FileDoc.PackFile(file, "", FileType.ZbV3Save, 3, 1, 2, null, "aes-code", "000001"));
            PmsConsts.CaSnValue = null;

            Assert.Equal(FileType.ZbV3Save, FileDoc.GetFileFileType(file));
            Assert.Equal("SN-PACK", PmsConsts.CaSnValue);
            Assert.Equal("000001", AppHelper.ZbFileJmClass.Substring(1, 6));
            Assert.True(FileDoc.UnPackFile(file, "", FileType.ZbV3Save));
            Assert.Equal(original, File.ReadAllBytes(file));
        }

        [Fact]
        public void A_file_without_the_container_token_is_refused()
        {
            string file = Path.Combine(_dir, "plain.txt");
            File.WriteAllText(file, "%PDF-1.7 not a sealed bid file, just text long enough");
            using (var doc = new FileDoc())
            {
                BidFileInfor info;
                Assert.False(doc.LoadFromFile(file, out info));
                Assert.Null(info);
            }
            Assert.False(FileDoc.UnPackFile(file, "", FileType.ZbV3Save));
            Assert.Equal(FileType.FtUnknow, FileDoc.GetFileFileType(file));
        }
    }
}
