/*
 * Holds the metadata and payload of one bid file as plain get/set properties over private backing
 * fields, with no validation or logic of its own. Nothing here checks that EncryptData, SignData,
 * FileCrc and FileMd5 agree with one another, so the code that fills the object has to keep them
 * consistent.
 */
namespace ServiceContract.drarolia.Public
{
    /// <summary>
    /// 投标文件信息
    /// </summary>
    public class BidFileInfor
    {
        private string _fileToken;
        private FileStatus _fileStatus;
        private FileType _fileType;
        private int _fileVersion;
        private string _encryptData;
        private string _signData;
        private string _fileName;
        /// <summary>
        /// Stored as a signed int, so a 32-bit CRC whose top bit is set is held as a negative
        /// number.
        /// </summary>
        private int _fileCrc;
        /// <summary>
        /// Stored as a string rather than a number, so the algorithm codes are carried as text such
        /// as "1".
        /// </summary>
        private string _fileCryptType;
        private string _fileMd5;

        /// <summary>
        /// 投标文件标识
        /// </summary>
        public string FileToken { get => _fileToken; set => _fileToken = value; }

        /// <summary>
        /// 投标文件状态
        /// </summary>
        public FileStatus FileStatus { get => _fileStatus; set => _fileStatus = value; }

        /// <summary>
        /// 投标文件类型
        /// </summary>
        public FileType FileType { get => _fileType; set => _fileType = value; }

        /// <summary>
        /// 投标文件版本号（从0开始）
        /// </summary>
        public int FileVersion { get => _fileVersion; set => _fileVersion = value; }

        /// <summary>
        /// 投标文件数据
        /// </summary>
        public string EncryptData { get => _encryptData; set => _encryptData = value; }

        /// <summary>
        /// 投标文件的签章数据。
        /// </summary>
        public string SignData { get => _signData; set => _signData = value; }

        /// <summary>
        /// 投标文件名
        /// </summary>
        public string FileName { get => _fileName; set => _fileName = value; }

        /// <summary>
        /// 投标文件的CRC校验码。
        /// </summary>
        public int FileCrc { get => _fileCrc; set => _fileCrc = value; }

        /// <summary>
        /// 加密算法类型：0：无加密算法；1:简单算法；2：高级算法。
        /// </summary>
        public string FileCryptType { get => _fileCryptType; set => _fileCryptType = value; }

        /// <summary>
        /// 投标文件的电子指纹。
        /// </summary>
        public string FileMd5 { get => _fileMd5; set => _fileMd5 = value; }
    }
}
