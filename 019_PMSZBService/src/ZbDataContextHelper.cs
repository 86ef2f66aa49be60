/*
 * Saves and opens project and tender files. A save first persists the data context, then
 * compresses a working folder into the target file, optionally with a password. For most types it
 * then calls FileDoc.PackFile with the file type, version and encryption class. The compression
 * and packing run on a background task while a modal loading page blocks the UI thread, and the
 * task closes that page when it ends. Opening works in reverse: it checks the CRC, unpacks the
 * file, picks the password from the stored encryption class, extracts to the temporary path and
 * packs the file again.
 */
using log4net;
using PMZipEx;
using WPF.PMSUI.WaitControl;
using PMSFramework.Utils;
using ServiceContract.drarolia.Consts;
using ServiceContract.drarolia.Public;
using ServiceContract.drarolia.zb;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Linq;
using ServiceContract.drarolia;
using System.Configuration;

namespace PMSZBService
{
    class ZbDataContextHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        // the AES key of random-password tender files comes from the app settings (ZbAesKey)
        private static string Key => ConfigurationManager.AppSettings["ZbAesKey"] ?? "AES_KEY_PLACEHOLDER";
        // the fixed password of tender files: app settings (ZbKey), else PmsConsts.ZbKey as the host set it
        private static string ZbKey => ConfigurationManager.AppSettings["ZbKey"] ?? PmsConsts.ZbKey;
        /// <summary>
        /// Shared by every save method and replaced on each call. Each exit of the background task
        /// closes it, and the ContinueWith closes it on a fault, so the blocking ShowDialog always
        /// returns.
        /// </summary>
        private static LoadingPage Tip { get; set; }

        /// <summary>
        /// Maps BidFileType to a save FileType and appends the matching extension when the name
        /// does not already contain it. For example, a ZbV3 project named "a" becomes "a" plus
        /// ExtZbprjExtend. Any other type keeps ZbSave and leaves the name unchanged.
        /// </summary>
        public static bool SaveProject(IZbDataContext zbDataContext)
        {
            if (zbDataContext == null)
            {
                Log.Error("zbDataContext is null");
                return false;
            }
            FileType fileType = FileType.ZbSave;
            if (zbDataContext.BidFileType == BidFileType.ZbV3)
            {
                fileType = FileType.ZbV3Save;
                if (!zbDataContext.FileName.Contains(PmsConsts.ExtZbprjExtend))
                {
                    zbDataContext.FileName += PmsConsts.ExtZbprjExtend;
                }
            }
            else if (zbDataContext.BidFileType == BidFileType.AddZb)
            {
                fileType = FileType.AddPrjSave;
                if (!zbDataContext.FileName.Contains(PmsConsts.ExtAddprjExtend))
                {
                    zbDataContext.FileName += PmsConsts.ExtAddprjExtend;
                }
            }
            else if (zbDataContext.BidFileType == BidFileType.KzjPrjFile)
            {
                fileType = FileType.KzjProjectSave;
                if (!zbDataContext.FileName.Contains(PmsConsts.ExtKzjprjExtend))
                {
                    zbDataContext.FileName += PmsConsts.ExtKzjprjExtend;
                }
            }
            // Save runs before compression so that the temporary path holds the current data when
            // it is zipped.
            bool saveResult = zbDataContext.Save();
            if (!saveResult)
            {
                Log.Error("save error");
                return false;
            }
            // Creates the parent folder of the target file, so the archive write does not fail on
            // a missing directory.
            if (!Directory.Exists(Path.GetFullPath(zbDataContext.FileName)))
            {
                string dirName = Path.GetDirectoryName(zbDataContext.FileName);
                if (dirName != null)
                {
                    Directory.CreateDirectory(dirName);
                }
            }
            Tip = new LoadingPage(GetActiveWind(), false);
            Task<bool> task = new Task<bool>(() =>
            {
                string passwd = "";
                string clss = "";
                string pass = "";
                // A project save uses no password. The empty pass and clss values are also what
                // PackFile writes, so no encryption class is recorded.
                bool un7Z = PmZipUtils.Zip7Z(zbDataContext.TemporaryPath, zbDataContext.FileName, passwd, 3);
                if (!un7Z)
                {
                    Log.Error("压缩文件失败!");
                    Tip?.Close();
                    return false;
                }
                bool packResult = FileDoc.PackFile(zbDataContext.FileName, "", fileType,
                    zbDataContext.MajVer, zbDataContext.MinVer, 2, zbDataContext, pass,clss);
                if (!packResult)
                {
                    Log.Error("写文件头错误!");
                    Tip?.Close();
                    return false;
                }
                Tip?.Close();
                return true;
            });
            task.ContinueWith(t => { if (t.IsFaulted) Tip?.Close(); });
            task.Start();
            // ShowDialog blocks until the task closes Tip. Result then yields the outcome, and if
            // the task faulted, reading Result rethrows the error wrapped in an
            // AggregateException.
            Tip?.ShowDialog("正在保存文件,请稍候...");
            return task.Result;
        }

        static Window GetActiveWind()
        {
            return PlatFormHelper.GetActiveWorkBench(BundleActivator.BundleContext) as Window;
        }

        /// <summary>
        /// Only ZbV3 and AddZb are accepted, and any other type fails before anything is saved.
        /// Unlike SaveProject, this compresses BuildPath into bulidfileName instead of the project
        /// file.
        /// </summary>
        public static bool SaveZbFile(IZbDataContext zbDataContext,string bulidfileName)
        {
            if (zbDataContext == null)
            {
                Log.Error("zbDataContext is null");
                return false;
            }
            var fileType = FileType.ZbSave;
            if (zbDataContext.BidFileType == BidFileType.ZbV3)
            {
                fileType = FileType.ZbV3Tender;
            }
            else if (zbDataContext.BidFileType == BidFileType.AddZb)
            {
                fileType = FileType.AddPrjTender;
            }
            else
            {
                Log.Error("filetype error");
                return false;
            }
            bool saveResult = zbDataContext.Save();
            if (!saveResult)
            {
                Log.Error("save error");
                return false;
            }

            if (!Directory.Exists(Path.GetFullPath(zbDataContext.FileName)))
            {
                string dirName = Path.GetDirectoryName(zbDataContext.FileName);
                if (dirName != null)
                {
                    Directory.CreateDirectory(dirName);
                }
            }
            Tip = new LoadingPage(GetActiveWind(), false);
            Task<bool> task = new Task<bool>(() =>
            {
                string passwd = "";
                string clss = "";
                string pass = "";

                // The encryption mode comes from the config ini under the build path and falls
                // back to the ZbNeedJm app setting when empty. "0" means no password, "1" means
                // the fixed ZbKey with ZbJmClass1, and "2" means a random password with
                // ZbJmClass2. Any other value leaves everything empty.
                var ini = new Ini(zbDataContext.BuildPath + PmsConsts.ConfigIniFile);
                string zbneedjm = ini.ReadValue("ZbNeedJm","Encrypt");
                if (string.IsNullOrEmpty(zbneedjm))
                {
                    string zbnj = ConfigurationManager.AppSettings["ZbNeedJm"];
                    if (!string.IsNullOrEmpty(zbnj))
                    {
                        zbneedjm = zbnj;
                    }
                }
                if (!string.IsNullOrEmpty(zbneedjm))
                {
                    if (zbneedjm.Equals("0"))
                    {
                        BundleActivator.Log.Info("招标文件不设置密码");
                        passwd = "";
                        clss = "";
                    }

                    if (zbneedjm.Equals("1"))
                    {
                        BundleActivator.Log.Info("招标文件设置固定密码");
                        passwd = ZbKey;
                        clss = PmsConsts.ZbJmClass1;
                    }

                    if (zbneedjm.Equals("2"))
                    {
                        BundleActivator.Log.Info("招标文件设置随机密码");
                        //随机密码
                        //将GUID转成字符串再替换掉其中的"-"和"{"和"}"
                        string guid = AppHelper.Zbprjguid.Replace("{", "");
                        string guid2 = guid.Replace("}", "");
                        string guid3 = guid2.Replace("-", "");
                        //截取GUID中的前10位作为文件的密码
                        passwd = guid3.Substring(0,10);
                        // The archive is locked with the plain ten-character password. Only its
                        // AES-encrypted form under Key goes into the header, where OpenProject
                        // reads it back.
                        pass = AesHelper.AesEncrypt(passwd, Key);
                        clss = PmsConsts.ZbJmClass2;
                    }
                }
                    
                bool un7Z = PmZipUtils.Zip7Z(zbDataContext.BuildPath, bulidfileName, passwd, 3);
                if (!un7Z)
                {
                    Log.Error("压缩文件失败!");
                    Tip?.Close();
                    return false;
                }
                bool packResult = FileDoc.PackFile(bulidfileName, "", fileType,
                    zbDataContext.MajVer, zbDataContext.MinVer, 2, zbDataContext, pass,clss);
                if (!packResult)
                {
                    Log.Error("写文件头错误!");
                    Tip?.Close();
                    return false;
                }
                Tip?.Close();
                return true;
            });
            task.ContinueWith(t => { if (t.IsFaulted) Tip?.Close(); });
            task.Start();
            Tip?.ShowDialog("正在保存文件,请稍候...");
            return task.Result;
        }

        /// <summary>
        /// Does not check the file type and never writes a PackFile header. It marks the bid
        /// section read-only in the template config, then zips BuildPath into bulidfileName with no
        /// password.
        /// </summary>
        public static bool SaveKzjFile(IZbDataContext zbDataContext, string bulidfileName)
        {
            if (zbDataContext == null)
            {
                Log.Error("zbDataContext is null");
                return false;
            }
            bool saveResult = zbDataContext.Save();
            if (!saveResult)
            {
                Log.Error("save error");
                return false;
            }

            string cfgfilepath = Path.Combine(zbDataContext.BuildPath, PmsConsts.ZbTemplateFile);
            ServiceContract.drarolia.Configuration cfgfile = XmlSerializerHelper.XmlDeserializeFromFile<ServiceContract.drarolia.Configuration>(cfgfilepath, Encoding.UTF8, true);
            // When the template cannot be read, the read-only step is skipped and the save
            // continues.
            if (cfgfile != null)
            {
                foreach (SummaryTitle titleList in cfgfile.Summarys.SummaryTitleList)
                {
                    //设置整个标段都只读
                    if (titleList.Token.Equals("zb"))
                    {
                        // Only the children of the first entry under a title whose token is
                        // exactly "zb" are marked read-only.
                        foreach (SummaryItem item in titleList.SummaryItemList[0].SummaryItemList)
                        {                                  
                            item.IsReadOnly = "1";
                        }
                    }
                }

                XmlSerializerHelper.XmlSerializeToFile(cfgfile, cfgfilepath, Encoding.UTF8);
                Log.Info("SaveCfgXml finish..");
            }

            if (!Directory.Exists(Path.GetFullPath(zbDataContext.FileName)))
            {
                string dirName = Path.GetDirectoryName(zbDataContext.FileName);
                if (dirName != null)
                {
                    Directory.CreateDirectory(dirName);
                }
            }
            Tip = new LoadingPage(GetActiveWind(), false);
            // Resets the loading page's progress before the background zip starts.
            Tip?.SetProgress(0, "");
            Task<bool> task = new Task<bool>(() =>
            {
                bool un7Z = PmZipUtils.ZipPmFile(zbDataContext.BuildPath, bulidfileName, "");
                if (!un7Z)
                {
                    Log.Error("压缩文件失败!");
                    Tip?.Close();
                    return false;
                }
                Tip?.Close();
                return true;
            });
            task.ContinueWith(t => { if (t.IsFaulted) Tip?.Close(); });
            task.Start();
            Tip?.ShowDialog("正在保存文件,请稍候...");
            return task.Result;
        }

        /// <summary>
        /// Returns false at the first failing step and logs which one failed.
        /// </summary>
        public static bool OpenProject(IZbDataContext zbDataContext, PackFileType packFileType)
        {
            if (packFileType == PackFileType.ZbGqptzb)
            {
                // ZbGqptzb files are plain archives, so they are extracted directly without a CRC
                // check or header handling.
                var unZipResult = PmZipUtils.UnZipPm(zbDataContext.FileName, zbDataContext.TemporaryPath + "\\", "");
                if (!unZipResult)
                {
                    Log.Error("kzjUnZippm file error..");
                    return false;
                }
            }
            else
            {
                if (FileDoc.VerifyFileCrc(zbDataContext.FileName))
                {
                    bool unPackResult =
                        FileDoc.UnPackFile(zbDataContext.FileName, "", (FileType)packFileType);
                    if (!unPackResult)
                    {
                        Log.Error("unpack file error..");
                        return false;
                    }
                    string pass = "";
                    string passwd = "";
                    // Takes six characters starting at index 1, so a stored value "[ABCDEF]"
                    // yields "ABCDEF". This throws if the stored value is shorter than seven
                    // characters.
                    string class1 = AppHelper.ZbFileJmClass.Substring(1, 6);
                    if (class1.Equals(PmsConsts.ZbJmClass1))
                    {
                        // Class 1 files open with the fixed key. Class 2 files use the 24
                        // characters after the first one of PwdCode, decrypted with Key, as the
                        // password. Any other class opens with an empty password.
                        pass = ZbKey;
                    }
                    else if (class1.Equals(PmsConsts.ZbJmClass2))
                    {
                        passwd = AppHelper.PwdCode.Substring(1, 24);
                        pass = AesHelper.AesDecrypt(passwd, Key);
                    }

                    var un7Z = PmZipUtils.Un7Z(zbDataContext.FileName, zbDataContext.TemporaryPath, pass);
                    if (!un7Z)
                    {
                        Log.Error("Un7Z file error..");
                        return false;
                    }
                    // The file is packed again with the same type, the encrypted code and the
                    // class, so its header keeps the encryption details it was opened with.
                    bool packResult = FileDoc.PackFile(zbDataContext.FileName, "", (FileType)packFileType,
                        zbDataContext.MajVer, zbDataContext.MinVer, 2, zbDataContext, passwd,class1);
                    if (!packResult)
                    {
                        Log.Error("pack file error..");
                        return false;
                    }
                }
                else
                {
                    Log.Error("verify file crc error..");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the numeric type from the file header. OpenProject casts it back to FileType for
        /// UnPackFile and PackFile.
        /// </summary>
        public static PackFileType GetFileType(string file)
        {
            return (PackFileType)FileDoc.GetFileFileType(file);
        }
    }
}
