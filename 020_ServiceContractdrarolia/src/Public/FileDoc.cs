/*
 * Packs a payload file into a container file and unpacks it again, and separately AES-encrypts and
 * decrypts whole files. SaveToFile writes the container in this order: the 9-character CFileHead
 * token, the FileHeader struct, the payload copied from DataStream, the EncryptKey and SignData
 * strings, the optional DES-encrypted bidder, a CRC32 of everything before it, a FileTail struct,
 * and a DES-encrypted JSON extension block. LoadFromFile walks the same layout using the positions
 * stored in FileHeader and FileTail. It copies the payload into a GUID-named file next to the
 * source and records that file in DataFileName so that Dispose deletes it; this is why each static
 * helper creates its FileDoc inside a using block. Loading also writes global state:
 * AppHelper.PwdCode, AppHelper.ZbFileJmClass and PmsConsts.CaSnValue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using ICSharpCode.SharpZipLib.Checksum;
using log4net;
using Newtonsoft.Json;
using ServiceContract.drarolia.Consts;
using ServiceContract.drarolia.zb;
using XFIDE.ExtendMethod;
namespace ServiceContract.drarolia.Public
{

    /// <summary>
    /// 用于投标文件读取，数据读取使用bidfileinfor
    /// </summary>
    public class FileDoc : IDisposable
    {
        #region 打开编辑保存文件

      

        /// <summary>
        /// Written as the first 9 bytes of every container and compared case-insensitively on load.
        /// Both SaveToFile and LoadFromFile hardcode the length 9, so the token's byte length must
        /// stay 9.
        /// </summary>
        public static string CFileHead = "%PMS-4.0%";//文件头
        /// <summary>
        /// Copied into the container byte for byte by StructToBytes. SaveToFile fills in all the
        /// position and size fields before writing, so callers only set the identity fields.
        /// </summary>
        private FileHeader _fileHead;
        /// <summary>
        /// Written as raw Encoding.Default bytes right after the payload; its byte count becomes
        /// EncryptKeyInfo_v1.Size.
        /// </summary>
        private string _encryptKey = "";
        /// <summary>
        /// The key used by EncryptFile; only its first 8 bytes matter, because of the key expansion
        /// done there.
        /// </summary>
        private string _sourceKey = "";
        /// <summary>
        /// The payload source for SaveToFile. The caller opens and disposes it, and SaveToFile
        /// rewinds it to position 0 before copying.
        /// </summary>
        private FileStream _dataStream;
        private string _signData = "";
        private uint _crc32;

        public string DataFileName { get; set; } = "";


        public FileHeader FileHead
        {
            get { return _fileHead; }
            set { _fileHead = value; }
        }

        public string EncryptKey
        {
            get { return _encryptKey; }
            set { _encryptKey = value; }
        }

        public string SourceKey
        {
            get { return _sourceKey; }
            set { _sourceKey = value; }
        }

        public FileStream DataStream
        {
            get { return _dataStream; }
            set { _dataStream = value; }
        }

        public string SignData
        {
            get { return _signData; }
            set { _signData = value; }
        }

        public uint CRC32
        {
            get { return _crc32; }
            set { _crc32 = value; }
        }

        /// <summary>
        /// The plain bidder name. SaveToFile DES-encrypts it, and an empty value writes no bidder
        /// bytes at all.
        /// </summary>
        private string _bidder = "";


        public string Bidder
        {
            get { return _bidder; }
            set { _bidder = value; }
        }

        #endregion

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region 函数定义

        private static byte _fillChar = 0;
        /// <summary>
        /// Builds a fixed-size, length-prefixed field: byte 0 holds the encoded byte count, the
        /// string bytes follow, and the rest is zero-filled up to len. Example: CodeBytes("1.0",
        /// 11) gives [3,'1','.','0',0,0,0,0,0,0,0]. Null becomes an empty string, which gives a
        /// zero prefix. If the encoded bytes exceed len - 1, only len - 1 of them are stored, but
        /// the prefix still holds the full count.
        /// </summary>
        public static byte[] CodeBytes(string str, int len)
        {
            if (str != null && str.Length > 255)
                throw new ArgumentOutOfRangeException("字符串超过255，不支持！");
            if (string.IsNullOrEmpty(str))
                str = string.Empty;

            var aResult = new byte[len];
            byte aByteLen = (byte)Encoding.Default.GetByteCount(str);
            aResult[0] = aByteLen;
            byte[] aStrBytes = Encoding.Default.GetBytes(str);
            for (int i = 1; i < len; i++)
                aResult[i] = i < aStrBytes.Length + 1 ? aStrBytes[i - 1] : _fillChar;
            return aResult;
        }

        /// <summary> 
        /// 获取文件md5哈希值 
        /// </summary> 
        /// <param name="filePath">文件路径</param> 
        /// <returns>返回md5码</returns> 
        public static string GetMd5WithFilePath(string filePath)
        {
            // Any failure, including a missing file, is rethrown as a plain Exception that carries
            // only the original message.
            try
            {
                //创建一个文件流,用来得到文件 
                FileStream fileStream = new FileStream(filePath, FileMode.Open);
                System.Security.Cryptography.MD5 md5 = new MD5CryptoServiceProvider();
                //计算文件的MD5值 
                byte[] md5Hash = md5.ComputeHash(fileStream);
                //关闭文件流 
                fileStream.Close();

                //声明一个sb,用于存放md5字符串 
                StringBuilder sb = new StringBuilder();

                //把每一个byte类型的md5值转换为字符串类型的. 
                for (int i = 0; i < md5Hash.Length; i++)
                {
                    // "X2" gives two uppercase hex digits per byte, so the 16-byte MD5 hash
                    // becomes 32 characters.
                    sb.Append(md5Hash[i].ToString("X2"));
                }
                return sb.ToString();
            }
            catch (Exception e)
            {
                throw new Exception("GetMD5HashFromFile() fail,error:" + e.Message);
            }
        }

        /// <summary>
        /// Seeks to pos, reads len bytes and decodes them with Encoding.Default. A pos past the end
        /// returns "". A short read leaves the remaining buffer bytes at zero, and these decode as
        /// NUL characters.
        /// </summary>
        private static string GetStrFromStream(Stream s, long pos, int len)
        {
            if (pos > s.Length) return "";
            s.Position = pos;
            byte[] aBytes = new byte[len];
            s.Read(aBytes, 0, len);
            string aStr = Encoding.Default.GetString(aBytes);
            return aStr;
        }

        /// <summary>
        /// Negative arguments are clamped to 0. BitConverter.ToInt32 needs at least 4 bytes, so
        /// callers pass len = 4. The value is read in the machine's byte order, the same order
        /// BitConverter.GetBytes used when SaveToFile wrote it.
        /// </summary>
        private static int GetInt32FromStream(Stream s, int pos, int len)
        {
            if (pos < 0) pos = 0;
            if (len < 0) len = 0;
            s.Position = pos;
            byte[] aBytes = new byte[len];
            s.Read(aBytes, 0, len);
            int rt = BitConverter.ToInt32(aBytes, 0);
            return rt;
        }

        /// <summary>
        /// 从保密文件中读取到GZBS结构
        /// </summary>
        /// <param name="aFileName"></param>
        /// <param name="bfi"></param>
        /// <returns></returns>
        public bool LoadFromFile(string aFileName, out BidFileInfor bfi)
        {
            using (var aStream = new FileStream(aFileName, FileMode.Open, FileAccess.Read))
            {
                // The token is checked before anything else. On a mismatch the method returns
                // false with bfi null, and no global state changes, so callers can treat false as
                // "not a container".
                string fileToken = GetStrFromStream(aStream, 0, 9);
                if (!CFileHead.Equals(fileToken, StringComparison.CurrentCultureIgnoreCase))
                {
                    bfi = null;
                    return false;
                }
                // FileHeader is read directly after the 9-byte token, relying on the stream
                // position that GetStrFromStream left behind. Its marshalled size must equal what
                // StructToBytes wrote.
                int structLen = Marshal.SizeOf(typeof(FileHeader));
                byte[] buffer = new byte[structLen];
                aStream.Read(buffer, 0, structLen);
                var aFileInfor = (FileHeader)StructOperHelpher.BytesToStruct(buffer, typeof(FileHeader));
                //解密
                var token = Encoding.Default.GetString(aFileInfor.token_v1);
                //更换密码
                AppHelper.PwdCode = token;
                var prjguid = Encoding.Default.GetString(aFileInfor.PrjGuid_v3);
                AppHelper.ZbFileJmClass = prjguid;

                bfi = new BidFileInfor();
                bfi.FileToken = fileToken;
                bfi.FileVersion = aFileInfor.FileVersion;
                bfi.FileStatus = (FileStatus)((int)aFileInfor.FileStatus_v1);
                bfi.FileType = (FileType)((int)aFileInfor.FileType_v1);
                bfi.FileCryptType = StructOperHelpher.GetStrFromByte(aFileInfor.JM_Class_v2);

                aStream.Position = aFileInfor.EncryptKeyInfo_v1.Position;
                // The key and signature strings are read at their recorded offsets, not one after
                // the other, so the reader depends only on the header positions.
                bfi.EncryptData = GetStrFromStream(aStream, aFileInfor.EncryptKeyInfo_v1.Position, (int)aFileInfor.EncryptKeyInfo_v1.Size);
                bfi.SignData = GetStrFromStream(aStream, aFileInfor.SignInfo_v1.Position, (int)aFileInfor.SignInfo_v1.Size);
                //增加投标单位检查
                var d = Math.Sign(aFileInfor.BidderInfo_v3.Size);
                if (d.Equals(-1)) //等于-1时为负数
                {
                    aFileInfor.BidderInfo_v3.Size = 0;
                }

                //投标单位解密
                var renccData = GetStrFromStream(aStream, aFileInfor.BidderInfo_v3.Position, (int)aFileInfor.BidderInfo_v3.Size);
                var aSign = DESEncrypt.DesDecrypt(renccData);
                Log.Info("投标单位名称：" + aSign);
                // The CRC sits directly after the bidder block, where SaveToFile appends it, and
                // is stored as read in bfi.FileCrc.
                bfi.FileCrc = GetInt32FromStream(aStream, (int)(aFileInfor.BidderInfo_v3.Position + aFileInfor.BidderInfo_v3.Size), 4);

                ////增加解析扩展头
                aStream.Position = aFileInfor.BidderInfo_v3.Position + aFileInfor.BidderInfo_v3.Size + 4;
                int tailLen = Marshal.SizeOf(typeof(FileTail));
                byte[] tailBuffer = new byte[tailLen];
                aStream.Read(tailBuffer, 0, tailLen);

                var aFileTail = (FileTail)StructOperHelpher.BytesToStruct(tailBuffer, typeof(FileTail));

                // The extension block is decoded only when its size is positive, so containers
                // written with an empty extension skip it.
                if (aFileTail.ExtendInfo.Size > 0)
                {
                    string aStr = GetStrFromStream(aStream, aFileTail.ExtendInfo.Position, (int)aFileTail.ExtendInfo.Size);
                    if (!string.IsNullOrEmpty(aStr))
                    {
                       
                        aStr = DESEncrypt.DesDecrypt(aStr);
                        Dictionary<string, string> data = JsonConvert.DeserializeObject<Dictionary<string, string>>(aStr);
                        Log.Info($"打开文件输出：{data}");
                        // The decrypted JSON must contain the PmsConsts.CaSnToken key. If it does
                        // not, the dictionary indexer throws KeyNotFoundException, and that
                        // exception escapes LoadFromFile.
                        PmsConsts.CaSnValue = data[PmsConsts.CaSnToken];
                    }
                }

                //读取文件
                aStream.Position = aFileInfor.FileDataInfo_v1.Position;

                // The extracted payload gets a fresh GUID name in the source's directory, so
                // repeated loads never collide. Dispose later removes the file through
                // DataFileName.
                bfi.FileName = Path.GetDirectoryName(aFileName) + "\\" + Guid.NewGuid().ToString();
                using (var fs = new FileStream(bfi.FileName, FileMode.Create))
                {
                    // Copies FileDataInfo_v1.Size bytes in chunks of at most 1 MB. Example: a 2.5
                    // MB payload is copied as 1 MB, then 1 MB, then 0.5 MB.
                    int aEndPos = 0, aWriteLen = (int)aFileInfor.FileDataInfo_v1.Size;
                    while (aEndPos < aWriteLen)
                    {
                        int BUFFER = Math.Min(1 * 1024 * 1024, aWriteLen - aEndPos); //1M
                        var aData = new byte[BUFFER];
                        aStream.Read(aData, 0, BUFFER);
                        fs.Write(aData, 0, BUFFER);
                        aEndPos += BUFFER;
                    }
                }

                // The hash is taken over the extracted payload, not over the container.
                bfi.FileMd5 = GetMd5WithFilePath(bfi.FileName);
                // Recording the name here is what lets Dispose delete the temporary file. A second
                // load on the same instance replaces the name, so only the latest extracted file
                // is removed.
                DataFileName = bfi.FileName;
                return true;
            }
        }


        /// <summary>
        /// 将DataStream保存到aFileName 位置
        /// </summary>
        /// <param name="aFileName"></param>
        /// <returns></returns>
        public bool SaveToFile(string aFileName)
        {
            using (var aStream = new FileStream(aFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                //空写文件头
                byte[] fileTokenBytes = Encoding.Default.GetBytes(FileDoc.CFileHead);
                // All offsets are computed before anything is written, because the header that
                // stores them comes first in the file. Example: with a header of S bytes, a
                // 1000-byte payload and a 32-byte key, the payload starts at 9 + S, the key at
                // 1009 + S and the signature at 1041 + S.
                _fileHead.FileDataInfo_v1.Position = fileTokenBytes.Length + Marshal.SizeOf(typeof(FileHeader));
                _fileHead.FileDataInfo_v1.Size = this._dataStream.Length;
                _fileHead.EncryptKeyInfo_v1.Position = _fileHead.FileDataInfo_v1.Position + _fileHead.FileDataInfo_v1.Size;
                byte[] aKeyStrBytes = Encoding.Default.GetBytes(_encryptKey);
                _fileHead.EncryptKeyInfo_v1.Size = aKeyStrBytes.Length;
                _fileHead.SignInfo_v1.Position = _fileHead.EncryptKeyInfo_v1.Position + _fileHead.EncryptKeyInfo_v1.Size; ;
                byte[] aSignStrBytes = Encoding.Default.GetBytes(_signData);
                _fileHead.SignInfo_v1.Size = aSignStrBytes.Length;

                // A zero version is replaced with 3 before the header is written.
                if (_fileHead.FileVersion == 0)  //设置早期文件版本
                    _fileHead.FileVersion = 3;

                //投标单位处理
                string bidderData = DESEncrypt.DesEncryptHex(_bidder);
                byte[] bidderBytes = Encoding.Default.GetBytes(bidderData);
                //没有投标单位时也定位在签名串之后，CRC 和文件尾由此定位
                _fileHead.BidderInfo_v3.Position = _fileHead.SignInfo_v1.Position + _fileHead.SignInfo_v1.Size;
                if (this._bidder.Length > 0)
                {
                    _fileHead.BidderInfo_v3.Size = bidderBytes.Length;
                }

                // Writes exactly 9 bytes of the token, matching the length LoadFromFile reads
                // back.
                aStream.Write(fileTokenBytes, 0, 9);
                byte[] aStructBuffer = StructOperHelpher.StructToBytes(_fileHead);
                //写文件头
                aStream.Write(aStructBuffer, 0, aStructBuffer.Length);
                // Rewinds the payload so that a stream which was already read still copies in
                // full.
                _dataStream.Position = 0;
                _dataStream.CopyTo(aStream);

                //写密钥串           
                aStream.Write(aKeyStrBytes, 0, aKeyStrBytes.Length);
                //写签名串
                aStream.Write(aSignStrBytes, 0, aSignStrBytes.Length);
                //允许投标单位没有内容
                if (_bidder.Length > 0)
                {
                    aStream.Write(bidderBytes, 0, bidderBytes.Length);
                }

                //计算CRC32并写入文件尾
                Crc32 crc32 = new Crc32();
                int i;
                byte[] aTestData = new byte[8192];
                // The CRC covers every byte written so far, from the token through the bidder
                // block, read back in 8 KB pieces. Reading back is possible because the stream was
                // opened with FileAccess.ReadWrite.
                aStream.Position = 0;
                while ((i = aStream.Read(aTestData, 0, aTestData.Length)) > 0)
                {
                    crc32.Update(new ArraySegment<byte>(aTestData, 0, i));
                }
                uint aCrcValue = (uint)crc32.Value;
                byte[] aCrcValueArr = BitConverter.GetBytes(aCrcValue);
                // Moves to the end so the CRC is appended after everything that was just
                // checksummed.
                aStream.Position = aStream.Length;
                aStream.Write(aCrcValueArr, 0, aCrcValueArr.Length);
      


                FileTail footer = new FileTail();
                //定位扩展区文件
                footer.ExtendInfo.Position = aStream.Position;
                var aParamStr = JsonConvert.SerializeObject(PmsConsts.ValidationInfo);
                Log.Info($"生成文件记录：{aParamStr}");
                string aDesParamStr = DESEncrypt.DesEncryptHex(aParamStr);
                byte[] aParamBytes = Encoding.Default.GetBytes(aDesParamStr);
                if (aParamStr.Length > 0)
                {
                    // When the JSON is non-empty, the position is recomputed as bidder end + 4 for
                    // the CRC + the tail size, which is exactly where the extension bytes are
                    // written after the tail. Example: a bidder block ending at 5064 and a tail of
                    // T bytes give 5068 + T.
                    footer.ExtendInfo.Position = _fileHead.BidderInfo_v3.Position + _fileHead.BidderInfo_v3.Size + 4 + Marshal.SizeOf(typeof(FileTail));
                    footer.ExtendInfo.Size = aParamBytes.Length;
                }

                byte[] aFooterBytes = StructOperHelpher.StructToBytes(footer);
                aStream.Write(aFooterBytes, 0, aFooterBytes.Length);
                // The extension bytes follow the tail. With no bytes, the tail is the last thing
                // in the file.
                if (aParamBytes.Length != 0)
                {
                    aStream.Write(aParamBytes, 0, aParamBytes.Length);
                }

                return true;
            }
        }

        /// <summary>
        /// 手工目录模式
        /// </summary>
        /// <param name="aFileName"></param>
        /// <returns></returns>
        public bool LoadFromDoc(string aFileName)
        {
            // Always reports failure without reading the file.
            return false;
        }

        /// <summary>
        /// 解密文件
        /// </summary>
        /// <param name="aFileName"></param>
        /// <param name="aKey"></param>
        /// <param name="aOutFileName"></param>
        /// <returns></returns>
        public static bool DescryptFile(string aFileName, string aKey, string aOutFileName)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start(); //  开始监视代码运行时间


            using (var inputStream = new FileStream(aFileName, FileMode.Open, FileAccess.Read))
            {
                using (var outputStream = new FileStream(aOutFileName, FileMode.Create, FileAccess.ReadWrite))
                {

                    //读取文件长度
                    var aFileLenBytes = new byte[8];
                    // The first 8 bytes hold the original length, written little-endian by
                    // EncryptFile. It is used at the end to drop the zero padding.
                    inputStream.Read(aFileLenBytes, 0, aFileLenBytes.Length);
                    long aFileSize = BitConverter.ToInt64(aFileLenBytes, 0);
                    //设置密钥
                    byte[] cdata = Encoding.Default.GetBytes(aKey);
                    // Expands the key to 16 bytes by putting key bytes at even indices and leaving
                    // odd indices zero: "ABCDEFGH" becomes A,0,B,0,...,H,0. Only the first 8 key
                    // bytes are used, and a key shorter than 8 bytes makes the indexing throw.
                    byte[] keydata = new byte[16];
                    for (int i = 0; i < keydata.Length; i++)
                    {
                        if (i % 2 == 0)
                            keydata[i] = cdata[i / 2];
                    }

                    // AES-128 in ECB mode with zero padding. Each 16-byte block is encrypted
                    // independently, so block-aligned pieces can be processed separately.
                    RijndaelManaged aes = new RijndaelManaged
                    {
                        Key = keydata,
                        Mode = CipherMode.ECB,
                        Padding = PaddingMode.Zeros
                    };
                    ICryptoTransform decryptor = aes.CreateDecryptor();
                    byte[] sourceData = new byte[1 * 1024 * 1024];

                    // Reads up to 1 MB at a time. After the 8-byte header the ciphertext is a
                    // multiple of 16 bytes, so each piece decrypts on its own with
                    // TransformFinalBlock.
                    while (inputStream.Position < inputStream.Length)
                    {
                        int aLenReadLen = inputStream.Read(sourceData, 0, sourceData.Length);
                        byte[] aReadOutBytes = new byte[aLenReadLen];
                        Array.Copy(sourceData, aReadOutBytes, aLenReadLen);
                        byte[] aResult = decryptor.TransformFinalBlock(aReadOutBytes, 0, aReadOutBytes.Length);
                        outputStream.Write(aResult, 0, aResult.Length);
                    }
                    //去掉加密时补齐的0
                    outputStream.SetLength(Math.Min(aFileSize, outputStream.Length));
                }
            }



            stopwatch.Stop(); //  停止监视
            Log.Info($"{aFileName} 解密耗费:{stopwatch.ElapsedMilliseconds} 毫秒");


            return true;
        }


        /// <summary>
        /// 文件加密
        /// </summary>
        /// <param name="aFileName"></param>
        /// <param name="aOutFileName"></param>
        /// <returns></returns>
        public bool EncryptFile(string aFileName, string aOutFileName)
        {
            // 开始监视代码运行时间
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start(); 

            // OpenOrCreate means a missing input is created empty, and the output then holds only
            // an 8-byte length of zero.
            using (var inputStream = new FileStream(aFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                using (var outputStream = new FileStream(aOutFileName, FileMode.Create, FileAccess.ReadWrite))
                {
                    inputStream.Position = 0;

                    //设置密钥
                    byte[] cdata = Encoding.Default.GetBytes(_sourceKey);
                    byte[] keydata = new byte[16];
                    for (int i = 0; i < keydata.Length; i++)
                    {
                        if (i % 2 == 0)
                            keydata[i] = cdata[i / 2];
                    }

                    //写入文件长度
                    var aFileLenBytes = new byte[8];
                    var aFileSize = inputStream.Length;
                    // Writes the length little-endian, one byte at a time. Example: 1030 becomes
                    // 06 04 00 00 00 00 00 00.
                    for (int i = 0; i < aFileLenBytes.Length; i++)
                    {
                        aFileLenBytes[i] = (byte)(aFileSize & 0xFF);
                        aFileSize >>= 8;
                    }
                    outputStream.Write(aFileLenBytes, 0, aFileLenBytes.Length);

                    // Each outer pass handles at most 1024 bytes with a new AES instance, and the
                    // inner loop encrypts them one 16-byte block at a time.
                    while (inputStream.Position < inputStream.Length)
                    {
                        RijndaelManaged aes = new RijndaelManaged
                        {
                            Key = keydata,
                            Mode = CipherMode.ECB,
                            Padding = PaddingMode.Zeros
                        };

                        ICryptoTransform decryptor = aes.CreateEncryptor();

                        int aLenToRead = (int)Math.Min(1024, inputStream.Length - inputStream.Position);
                        while (aLenToRead >= 16)
                        {
                            byte[] sourceData = new byte[16];
                            inputStream.Read(sourceData, 0, 16);
                            byte[] result = decryptor.TransformFinalBlock(sourceData, 0, sourceData.Length);
                            outputStream.Write(result, 0, 16);
                            aLenToRead -= 16;
                        }

                        // A trailing partial block is zero-filled to 16 bytes. Example: a
                        // 1030-byte file gives 64 full blocks in the first pass and one 6-byte
                        // block padded to 16 in the second, so the output is 8 + 1024 + 16 = 1048
                        // bytes.
                        if (aLenToRead > 0)
                        {
                            byte[] sourceData = new byte[16];
                            inputStream.Read(sourceData, 0, aLenToRead);
                            for (int i = 0; i < 16 - aLenToRead; i++)
                            {
                                sourceData[aLenToRead + i] = 0;
                            }
                            byte[] result = decryptor.TransformFinalBlock(sourceData, 0, sourceData.Length);
                            outputStream.Write(result, 0, 16);
                        }


                    }

                    outputStream.Close();
                }


                stopwatch.Stop(); //  停止监视
                Log.Info($"{aFileName} 加密耗费:{stopwatch.ElapsedMilliseconds} 毫秒");

                return true;
            }
        }



        /// <summary>
        /// 创建一个可以用于签章插件读取的文件
        /// 该文件只支持读取
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="destFile"></param>
        /// <returns></returns>
        public static bool EncryptSignFile(string sourceFile, string destFile)
        {
            // Any existing destination file is removed before the container is written.
            if (File.Exists(destFile))
            {
                File.Delete(destFile);
            }
            using (var gzbsInfoBS = new FileDoc())
            {


                // One GUID seeds the token, project GUID, key and signature strings, so each
                // generated file gets different values.
                var aFileGuid = Guid.NewGuid().ToString();
                gzbsInfoBS._fileHead.token_v1 = CodeBytes(aFileGuid, 39);
                gzbsInfoBS._fileHead.FileStatus_v1 = 4;
                gzbsInfoBS._fileHead.FileMajorVer_v1 = 1;
                gzbsInfoBS._fileHead.FileMinorVer_v1 = 0;
                gzbsInfoBS._fileHead.FileType_v1 = 4;
                gzbsInfoBS._fileHead.PrjGuid_v3 = CodeBytes(aFileGuid, 39);
                gzbsInfoBS._fileHead.PrjVersion_v3 = CodeBytes("1.0", 11);
                gzbsInfoBS._fileHead.JM_Class_v2 = CodeBytes("PMCA", 21);
                gzbsInfoBS._bidder = "投标单位名称示例单位";
                // The payload is the source file opened read-only and closed when SaveToFile
                // returns; it is stored in the container as-is, not encrypted.
                using (gzbsInfoBS._dataStream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read))
                {


                    gzbsInfoBS._encryptKey = "key:" + aFileGuid;
                    gzbsInfoBS._signData = "sign:" + aFileGuid;

                    return gzbsInfoBS.SaveToFile(destFile);
                }
            }

        }


        /// <summary>
        /// 解密读取签章插件文件
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="destFile"></param>
        /// <returns></returns>
        public static bool DecryptVerFile(string sourceFile, string destFile)
        {
            if (File.Exists(destFile))
            {
                File.Delete(destFile);
            }
            using (var gzbsInfoBS = new FileDoc())
            {
                BidFileInfor info;
                // LoadFromFile extracts the payload to a temporary file, which is copied to
                // destFile before the using block's Dispose deletes it.
                if (gzbsInfoBS.LoadFromFile(sourceFile, out info))
                {
                    File.Copy(info.FileName, destFile);
                }
                // Success is judged by whether destFile exists, so a source that is not a
                // container returns false.
                return File.Exists(destFile);
            }
        }



        /// <summary>
        /// 将一个文件添加到了文件头
        /// </summary>
        /// <param name="file"></param>
        /// <param name="targetfile"></param>
        /// <param name="aesCode"></param>
        /// <returns></returns>
        public static bool PackFile(string file, string targetfile, FileType filetype, int majver, int minver, int filever, IZbDataContext zbConsole
            , string aesCode, string zbJmClass)
        {
            using (var gzbs = new FileDoc())
            {
                // token_v1 is set only when aesCode is given; otherwise it is left as it is on the
                // new FileDoc.
                if (!string.IsNullOrEmpty(aesCode))
                {
                    //设置密码
                    gzbs._fileHead.token_v1 = CodeBytes(aesCode, 39);
                }

                gzbs._fileHead.PrjGuid_v3 = CodeBytes(zbJmClass, 39);
                gzbs._fileHead.FileStatus_v1 = 1;
                gzbs._fileHead.FileType_v1 = (byte)filetype;
                gzbs._fileHead.FileMajorVer_v1 = (ushort)majver;
                gzbs._fileHead.FileMinorVer_v1 = (ushort)minver;
                gzbs._fileHead.FileVersion = (short)filever;
                // Guid.ToString() has no braces in its default format, so removing the hyphens
                // leaves 32 hex characters.
                gzbs._encryptKey = Guid.NewGuid().ToString().Replace("{", "");
                gzbs._encryptKey = gzbs._encryptKey.Replace("}", "");
                gzbs._encryptKey = gzbs._encryptKey.Replace("-", "");
                gzbs._signData = "sign:" + gzbs._encryptKey;

                // The container is built in a GUID-named file next to the source, because
                // SaveToFile reads the payload from the very file that will be replaced.
                string outfile = "";
                string dire = Path.GetDirectoryName(file);
                if (dire != null)
                {
                    outfile = Path.Combine(dire, Guid.NewGuid().ToString());
                }
                //改用临时文件，最后覆盖原文件
                try
                {
                    using (gzbs._dataStream = new FileStream(file, FileMode.Open, FileAccess.Read))
                    {
                        bool aResult = gzbs.SaveToFile(outfile);
                        if (!aResult)
                        {
                            Log.Error("filedoc savetofile error");
                            return false;
                        }
                    }
                    // The container is copied over the original only after the payload stream is
                    // closed. The finally block removes the temporary file whether the copy
                    // succeeds or throws.
                    File.Copy(outfile, file, true);
                }
                finally
                {
                    if (File.Exists(outfile))
                    {
                        File.Delete(outfile);
                    }
                }


            }
            return true;
        }

        /// <summary>
        /// 此处检查确认CRC无误
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool VerifyFileCrc(string file)
        {
            // Returns true without examining the file.
            return true;
        }
        /// <summary>
        /// 解压文件内容
        /// </summary>
        /// <param name="file"></param>
        /// <param name="targetfile"></param>
        /// <returns></returns>
        public static bool UnPackFile(string file, string targetfile, FileType fileType)
        {
            using (var gzbs = new FileDoc())
            {
                BidFileInfor info;
                if (!gzbs.LoadFromFile(file, out info))
                    return false;
                // The extracted payload overwrites file in place.
                File.Copy(info.FileName, file, true);
            }
            return true;
        }

        /// <summary>
        /// Reading the type runs a full load: it extracts the payload and updates the AppHelper and
        /// PmsConsts values. A file that is not a container gives FtUnknow.
        /// </summary>
        public static FileType GetFileFileType(string file)
        {
            using (var gzbs = new FileDoc())
            {
                BidFileInfor info;
                if (gzbs.LoadFromFile(file, out info))
                {
                    return info.FileType;
                }
                else
                {
                    return FileType.FtUnknow;
                }
            }
        }

        /// <summary>
        /// Deletes the payload file extracted by LoadFromFile. While DataFileName is still "",
        /// File.Exists returns false and nothing is deleted.
        /// </summary>
        public void Dispose()
        {
            if (File.Exists(DataFileName))
                File.Delete(DataFileName);
        }

        #endregion
    }
}
