using System.Runtime.InteropServices;

namespace ServiceContract.drarolia.Public
{
    /// <summary>
    /// 文件中一段数据的位置和长度
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FileBlockInfo
    {
        public long Position;
        public long Size;
    }

    /// <summary>
    /// 投标文件头（紧跟在 "%PMS-4.0%" 之后）
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FileHeader
    {
        public short FileVersion;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 39)]
        public byte[] token_v1;
        public byte FileStatus_v1;
        public byte FileType_v1;
        public ushort FileMajorVer_v1;
        public ushort FileMinorVer_v1;
        public FileBlockInfo FileDataInfo_v1;
        public FileBlockInfo EncryptKeyInfo_v1;
        public FileBlockInfo SignInfo_v1;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
        public byte[] JM_Class_v2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 39)]
        public byte[] PrjGuid_v3;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
        public byte[] PrjVersion_v3;
        public FileBlockInfo BidderInfo_v3;
    }

    /// <summary>
    /// 投标文件尾（CRC 之后），指向扩展信息
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FileTail
    {
        public FileBlockInfo ExtendInfo;
    }

    /// <summary>
    /// 文件类型（文件头 FileType_v1），取值与 zb.PackFileType 对齐
    /// </summary>
    public enum FileType
    {
        FtUnknow = 0,
        ZbSave = 1,
        AddPrjTender = 5,
        AddPrjSave = 6,
        KzjProjectSave = 7,
        ZbV3Save = 11,
        ZbV3Tender = 12
    }

    /// <summary>
    /// 文件状态（文件头 FileStatus_v1）
    /// </summary>
    public enum FileStatus
    {
        /// <summary>招标文件</summary>
        Zbdoc = 1,
        /// <summary>已加密，未签名</summary>
        fs_bid_encryption = 2,
        /// <summary>已加密并签名</summary>
        fs_bid_encryption_and_sign = 4,
        CS_FS_OK = 4,
        Generated = 4,
        /// <summary>资格预审包，已签名</summary>
        fs_single_qualified_pkg_and_sign = 5
    }
}
