/*
 * Holds application-wide settings and helpers: public static fields keep session state and file
 * locations, with every location built once, at type initialization, by appending fixed relative
 * parts to the application base directory. The static methods do not depend on each other, apart
 * from the IP helpers that use IsValidIpV4Address and GetSystemOs. CopyFileTo and DelFileTo share
 * AppTempCopeDir as a scratch folder, so a copy should come before the delete that removes it. The
 * other helpers cover folder copy and delete, registry checks for installed office suites,
 * Word-to-PDF export through COM, machine facts read through WMI, public IP lookups over HTTP,
 * folder ACL grants, and a per-install id kept under HKEY_LOCAL_MACHINE. Hardware and network
 * lookups mostly return "Unknow" on failure, while the public-IP helpers log the error and then
 * throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using System.Text.RegularExpressions;
using System.Threading;

using DevExpress.Mvvm.Native;
using Microsoft.Win32;
using Newtonsoft.Json;
using PMSFramework.Utils;
using ServiceContract.drarolia.zb;
using ServiceContract.drarolia.version;
using ServiceContract.drarolia.InputSSWC;

using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using log4net;
using File = System.IO.File;
using Microsoft.Office.Interop.Word;
using Word = Microsoft.Office.Interop.Word;
using System.Management;
using System.Text;

namespace ServiceContract.drarolia.Public
{
    /// <summary>
    /// 公共对象，包括各个文件的存放位置等；
    /// </summary>
    public static class AppHelper
    {
        /// <summary>
        /// One logger for the whole class, keyed to the declaring type that reflection finds at
        /// type initialization.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The public mutable fields from here on hold state shared across the program, and nothing
        /// in this class assigns them. Access is not synchronized, so readers on other threads may
        /// see any value last written.
        /// </summary>
        public static IZbDataContext AppBusZbdata;
        public static IVersion AppVer = null;
        public static string CheckZbDbPath;
        public static string InputChoseFileType;
        public static string InputChoseZbConfigGuid;
        public static string InputXmlPath;
        public static string TbCheckzbDbPath;
        public static List<QdItem> QdConfigValue;
        public static string PwdCode;
        public static string Zbprjguid;
        public static string ZbFileJmClass;
        public static string UnZipFilePath;
        public static string TempFilePath;
        public static string InputChoseFile;
        public static string InputDbPath;
        public static bool InputIsKzj;
        public static string H5PdfView;
        public static string GeneratedFilePath;
        public static string CheckConfigPath;
        public static string ReportPath;
        public static string UnZipCreateDbPath;

        /// <summary>
        /// BaseDirectory normally ends with a directory separator, so each path below is built by
        /// plain string concatenation with no extra backslash. For example, "C:\App\" becomes
        /// "C:\App\templates\".
        /// </summary>
        public static string AppDir = System.AppDomain.CurrentDomain.BaseDirectory;
        public static string AppTemplatesDir = AppDir + "templates\\";
        public static string AppTemporaryDir = AppDir + "temporary\\";
        public static string AppMyProjectDir = AppDir + "我的工程\\";
        /// <summary>
        /// Starts with the same text as AppMyProjectDir, but it is a separate field, so reassigning
        /// one leaves the other unchanged.
        /// </summary>
        public static string FilePath = AppDir + "我的工程\\";
        public static string AppBidTemplateDir = AppDir + "BidTemplate\\";
        public static string AppBusAreasChose = AppDir + "Config\\UI\\Areas.xml";
        public static bool IsBusGj = false;
        public static string BusConfFilePath = AppDir + "templates\\商务标\\BusConf.xml";
        public static string CreTreeConfigPath = AppDir + "Config\\zixinbiao\\TreeNode.xml";
        public static string FileAreano = "";
        public static string CreServiceConfigPath = AppDir + "Config\\zixinbiao\\ServiceConfig.xml";
        public static string HtmlTempletePath = AppDir + "Config\\zixinbiao\\Templete.html";
        public static string QdConfig = "QdConfig.xml";

        public static string AppTempCopeDir = AppDir + "temporary\\tempfile\\";
        /// <summary>
        /// Unlike its neighbours this path has no trailing backslash, so callers must add a
        /// separator before appending a file name.
        /// </summary>
        public static string AppTempCopeDirByHtml = AppDir + "temporary\\tempfile\\Html";
        public static string AppTempCopeDirByReport = AppDir + "temporary\\tempfile\\report\\";

        public static string AppXsdEnvolopeDir = AppDir + "XSD\\Envolope\\";
        public static string AppXsdInfoDir = AppDir + "XSD\\Info\\";

        public static string Version = "version.ini";
        /// <summary>
        /// Full path of the version file in the application folder, built from the Version name
        /// above.
        /// </summary>
        public static string AppversionPath = AppDir + Version;
        public static string MobileCaConfigPath = AppDir + "Config\\Input\\MobileCaConfig.xml";

        public static string DzpbVarPath = AppDir + "Config\\Input\\DzpbVar.xml";
        public static string DzpbVarWaterConservancyPath = AppDir + "Config\\Input\\浙江\\水利\\DzpbVarWaterConservancy.xml";
        public static string DzpbVarHighWayConservancyPath = AppDir + "Config\\Input\\浙江\\公路\\DzpbVarHighWayConservancy.xml";
        public static string InfoBackVarPath = AppDir + "Config\\Input\\ProjectInfo.xml";

        /// <summary>
        /// The two readonly names below are bare folder names, not full paths; callers combine them
        /// with a project directory.
        /// </summary>
        public static readonly string ZbQdDir = "ZbQds";
        public static readonly string TbQdDir = "TbQds";
        public static string QdConfigToken = "多清单配置";
        public static string HighWayQdXsd = AppDir + "Xsd\\浙江省公路工程电子招投标数据交换标准V1.4.xsd";
        public static string PdfSignXmlPath = "";

        public static string LockNumber = "";
        public static bool IsReportSecondaryDevelopment = false;
        public static bool IsReadHistoryDb = false;
        /// <summary>
        /// A relative report template path. It is not rooted at AppDir, so it resolves against
        /// whatever base the caller combines it with.
        /// </summary>
        public static readonly string SummaryReport = @"Report\浙江省\宁波水利\水利\汇总表\投标报价汇总表.frx";
        #region 2.0
        public static string QdxmlXsd = AppDir + "Xsd\\浙江省建设工程计价成果文件数据标准2.0.xsd";
        public static string XiangshanQdxmlXsd = AppDir + "Xsd\\象山标准接口.xsd";
        #endregion

        #region 202312变更
        public static string Sg2023QdxmlXsd = AppDir + "Xsd\\浙江省建设工程计价成果文件数据交换标准DBJ33 T1103-2023-1102.xsd";

        #endregion
        #region 无锡 公路
        public static string AppTempCopeDirByDownPath = AppDir+ "temporary\\downLoad\\";

        public static string TbLockNum = "";//读取锁标号
        public static string CaLockSnNum = "";//读取ca标号
        #endregion
        #region 嘉兴

        public static string AreaPermissions = "";
        public static string IsDoCheck = "";
        public static string CaPermissions = "";
        #endregion
        /// <summary>
        /// Bare database file names, to be joined to a project or temp folder by callers.
        /// </summary>
        public static readonly string DbName = "zb.db";
        public static readonly string TbDbName = "tb.db";
        public static string PrjName = "";
        public static string Tbr = "";
        public static string Fr = "";
        public static bool NeedGetZbPrj = false;
        /// <summary>
        /// Fallback lookup endpoint, used only by GetClientInternetIpAddress2 when the first
        /// service's reply deserializes to null.
        /// </summary>
        private static string IPRequestUrl = "http://ip.chinaz.com/getip.aspx";

        #region 
        /// <summary>
        /// 解锁文件
        /// </summary>
        public static void UnLockFile(string fileName)
        {
            // Replaces every attribute, including ReadOnly and Hidden, with Normal so that a later
            // write or delete is not refused. If the file does not exist, File.SetAttributes
            // throws.
            File.SetAttributes(fileName, FileAttributes.Normal);
        }
        #endregion
        #region 从源文件夹copy到目的文件夹

        /// <summary> 
        /// 从源文件夹copy到目的文件夹
        /// </summary> 
        /// <param name="sourcePath">原始文件路径</param>
        /// <param name="destPath">目的文件路径</param> 
        public static void CopyFolder(string sourcePath, string destPath)
        {
            // A missing source is only logged, not thrown, so the caller cannot tell a skipped
            // copy from a successful one.
            if (Directory.Exists(sourcePath))
            {
                if (!Directory.Exists(destPath))
                {
                    try
                    {
                        // Directory creation failures are rethrown as a plain Exception carrying
                        // only the original message.
                        Directory.CreateDirectory(destPath);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("创建目标目录失败：" + ex.Message);
                    }
                }
                // Copies only the files directly in sourcePath here; subfolders are handled by the
                // recursion below.
                List<string> files = new List<string>(Directory.GetFiles(sourcePath));//文件列表
                files.ForEach(c =>
                {
                    string destFile = Path.Combine(new string[] { destPath, Path.GetFileName(c) });
                    // File.Copy without the overwrite flag throws if the target exists, so any
                    // existing target is deleted first. The target is therefore replaced, not
                    // merged.
                    if (File.Exists(destFile))
                    {
                        File.Delete(destFile);
                    }
                    File.Copy(c, destFile);            //Copy文件
                });
                // Recurses once per subfolder, keeping the same relative layout. For example,
                // source "a" holding x.txt and b\y.txt yields dest\x.txt and dest\b\y.txt, with
                // dest\b created by the recursive call.
                List<string> folders = new List<string>(Directory.GetDirectories(sourcePath));//文件夹列表
                folders.ForEach(c =>
                {
                    string destDir = Path.Combine(new string[] { destPath, Path.GetFileName(c) });
                    CopyFolder(c, destDir);      //构建目标路径,递归Copy      
                });
            }
            else
            {
                Log.Info("源目录不存在【" + sourcePath + "】");
            }
        }
        #endregion
        
        #region 清除文件夹下所有文件

        /// <summary>
        /// 清除文件夹下所有文件
        /// </summary>
        public static void ClearDir(string sourceDir)
        {
            try
            {
                // Empties sourceDir but keeps the folder itself. Any exception, such as a locked
                // file or a missing folder, is logged and swallowed, so deletion stops at the
                // first failure and the remaining entries stay in place.
                var dir = new DirectoryInfo(sourceDir);
                var fileinfo = dir.GetFileSystemInfos();  //返回目录中所有文件和子目录
                foreach (var fsi in fileinfo)
                {
                    if (fsi is DirectoryInfo) //判断是否文件夹
                    {
                        var subdir = new DirectoryInfo(fsi.FullName);
                        // Both branches remove the subfolder: Delete() is enough when it is empty,
                        // and Delete(true) removes its contents recursively.
                        if (subdir.GetFileSystemInfos().ToList().Count == 0)
                        {
                            subdir.Delete();
                        }
                        else
                        {
                            subdir.Delete(true); //删除子目录和文件
                        }
                    }
                    else
                    {
                        File.Delete(fsi.FullName); //删除指定文件
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("{0}", ex);
            }
        }
        #endregion

        #region 从文件到路径下到文件夹下面

        /// <summary>
        /// 从文件到路径下的文件夹下去
        /// </summary>
        public static string CopyFileTo(string souFile)
        {
            // Copies one file into the shared scratch folder AppTempCopeDir, creating the folder
            // first. CreateDirectory does nothing if the folder already exists.
            string targetDir = AppTempCopeDir;
            try
            {
                Directory.CreateDirectory(targetDir);
            }
            catch (Exception ex)
            {
                throw new Exception("创建目标目录失败：" + ex.Message);
            }
            try
            {
               
                // AppTempCopeDir already ends with a backslash, so the joined path carries a
                // doubled separator, which Windows file APIs accept. For "D:\a\b.docx" the result
                // is AppDir + "temporary\tempfile\\b.docx".
                var targetFile= targetDir + "\\" + Path.GetFileName(souFile);
                // Overwrite is true, so copying two sources with the same file name keeps only the
                // last one.
                File.Copy(souFile, targetFile, true);      
                return targetFile;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("{0}", ex);
                // Copy failures return an empty string instead of throwing, so callers must check
                // for "" before using the path. Directory creation failures above still throw.
                return "";
            }        
        }
        #endregion

        #region 删除目录
        /// <summary>
        /// 删除路径下的文件
        /// </summary>
        public static void DelFileTo()
        {
            // Removes the whole scratch folder, including the folder itself. No exception is
            // caught, so calling this when the folder does not exist throws from
            // GetFileSystemInfos.
            var dir = new DirectoryInfo(AppTempCopeDir);
            if (dir.GetFileSystemInfos().ToList().Count == 0)
            {
                dir.Delete();
            }
            else
            {
                // Delete(true) removes the contents recursively; the empty case above needs no
                // recursion.
                dir.Delete(true);
            }
        }
        #endregion
      
        #region 删除文件夹及其内容

        /// <summary>
        /// 删除文件夹及其内容
        /// </summary>
        public static void DeleteDir(string file)
        {
            // Recursive delete that clears attributes on each folder before removing its entries,
            // so read-only folders can be removed. Any exception is logged and ends this level of
            // the recursion, which can leave a partial tree behind.
            try
            {
                //去除文件夹和子文件的只读属性
                //去除文件夹的只读属性
                DirectoryInfo fileInfo = new DirectoryInfo(file);
                // Setting Attributes to 0 clears every flag on the folder, including ReadOnly.
                fileInfo.Attributes = 0;

                //去除文件的只读属性
                File.SetAttributes(file, FileAttributes.Normal);

                //判断文件夹是否还存在
                if (System.IO.Directory.Exists(file))
                {
                    // Directory entries are separated with File.Exists: files are deleted here,
                    // and anything else is treated as a subfolder and handled by recursion.
                    foreach (string f in Directory.GetFileSystemEntries(file))
                    {
                        if (File.Exists(f))
                        {
                            //如果有子文件删除文件
                            File.Delete(f);
                            // Echoes each deleted file path to the console, which only shows when
                            // a console is attached.
                            Console.WriteLine(f);
                        }
                        else
                        {
                            //循环递归删除子文件夹
                            DeleteDir(f);
                        }
                    }
                    //删除空文件夹
                    Directory.Delete(file);
                }
            }
            catch (Exception ex)
            {
                Log.Error(Log, ex);
            }
        }
        #endregion

        #region 获取附件路径
        /// <summary>
        /// Expects path to end with a separator: "D:\prj\" gives "D:\prj\file\". The folder is
        /// created on first use, and creation failures are rethrown with a prefixed message.
        /// </summary>
        public static string GetFilesDir(string path)
        {
            string DirFiles = path + "file\\";
            if (!Directory.Exists(DirFiles))
            {
                try
                {
                    Directory.CreateDirectory(DirFiles);
                }
                catch (Exception ex)
                {
                    throw new Exception("创建目标目录失败：" + ex.Message);
                }
            }

            return DirFiles;
        }
        #endregion
        #region 检查WPS的安装
        /// <summary>
        /// 检查WPS的安装
        /// </summary>
        public static bool IsWpsInstall()
        {
            // Looks only in the current user's hive. It returns true only when the key exists, the
            // InstallRoot value is present and office6\wps.exe exists under that root.
            bool repvalue = false;
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Kingsoft\\Office\\6.0\\common");

            if (key != null)
            {
                if (key.GetValue("InstallRoot") != null)
                {
                    string wpspath = key.GetValue("InstallRoot").ToString();
                    if (File.Exists(wpspath + "\\office6\\wps.exe"))
                    {
                        repvalue = true;
                    }
                }
            }
            return repvalue;
        }
        #endregion

        #region 检查Office的安装
        /// <summary>
        /// 检查Word的安装
        /// </summary>
        public static bool IsOfficeInstall(string officever)
        {
            // officever is placed directly into the key path, so "16.0" checks
            // SOFTWARE\Microsoft\Office\16.0\Common\InstallRoot.
            bool repvalue = false;

            RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Office\\" + officever + "\\Common\\InstallRoot");
            // Also checks the Wow6432Node view, where 32-bit Office registers on 64-bit Windows. A
            // hit in either view makes the result true.
            RegistryKey key1 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Office\\" + officever + "\\Common\\InstallRoot");
            if (key != null)
            {
                if (key.GetValue("Path") != null)
                {
                    string offpath = key.GetValue("Path").ToString();
                    // The Path value is joined without a separator, so it must already end with a
                    // backslash for WINWORD.EXE to be found.
                    if (File.Exists(offpath + "WINWORD.EXE"))
                    {
                        repvalue = true;
                    }
                }
            }
            if (key1 != null)
            {
                if (key1.GetValue("Path") != null)
                {
                    string offpath = key1.GetValue("Path").ToString();
                    if (File.Exists(offpath + "WINWORD.EXE"))
                    {
                        repvalue = true;
                    }
                }
            }
            return repvalue;
        }
        #endregion

        #region 生成PDF
        /// <summary>
        /// 使用word方式生成pdf
        /// </summary>
        public static bool WordToPDFWithOffice(string sourcePath, string targetPath)
        {
            bool isConvert = false;
            // Starts a separate hidden Word instance through COM interop, so Word must be
            // installed or this constructor throws before the try block and the exception escapes
            // to the caller.
            Word._Application wordapp = new Word.ApplicationClass();
            Word._Document wordDoc = null;
            try
            {
                wordapp.Visible = false;
                Word.Documents docs = wordapp.Documents;
                object objSource = sourcePath;
                object missing = Type.Missing;
                // Every optional Open parameter is passed as Type.Missing so Word uses its
                // defaults; only the source path is supplied.
                wordDoc = docs.Open(ref objSource,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing);//打开这个这个文档   
                // Exports the whole document as PDF with no bookmarks, document properties left
                // out, structure tags included, and bitmaps used for fonts that cannot be
                // embedded. From and To only apply to page-range exports.
                wordDoc.ExportAsFixedFormat(targetPath, ExportFormat: WdExportFormat.wdExportFormatPDF, OpenAfterExport: false,
                    OptimizeFor: WdExportOptimizeFor.wdExportOptimizeForPrint, Range: WdExportRange.wdExportAllDocument,
                    From: 1, To: 1, Item: WdExportItem.wdExportDocumentContent, IncludeDocProps: false,
                    KeepIRM: true, CreateBookmarks: WdExportCreateBookmarks.wdExportCreateNoBookmarks,
                    DocStructureTags: true, BitmapMissingFonts: true, UseISO19005_1: false,
                    FixedFormatExtClassPtr: ref missing);//导出PDF
                isConvert = true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // Export errors are printed to the console only, and false is returned.
                isConvert = false;
            }
            finally
            {
                // The finally block closes the document and quits Word on both success and
                // failure, so the Word process started above does not stay running.
                if (wordDoc != null)
                {
                    wordDoc.Close();
                }
                if (wordapp != null)
                {
                    wordapp.Quit();
                }
            }
            return isConvert;
        }

        /// <summary>
        /// 转换为Pdf
        /// </summary>
        /// <param name="sFile">原始word文件</param>
        /// <param name="toFile">转换后的pdf生成路径</param>
        public static bool WordToPDF(string sFile, string toFile)
        {
            // Same export as WordToPDFWithOffice, but errors are logged. The outer try also
            // catches a failure to start Word, which the other method lets escape.
            try
            {
                Word._Application appication = new Word.ApplicationClass();
                Word._Document document = null;
                try
                {
                    appication.Visible = false;
                    Word.Documents docs = appication.Documents;
                    object objSource = sFile;
                    object missing = Type.Missing;
                    document = docs.Open(ref objSource,
                        ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing);

                    document.ExportAsFixedFormat(toFile, ExportFormat: WdExportFormat.wdExportFormatPDF, OpenAfterExport: false,
                        OptimizeFor: WdExportOptimizeFor.wdExportOptimizeForPrint, Range: WdExportRange.wdExportAllDocument,
                        From: 1, To: 1, Item: WdExportItem.wdExportDocumentContent, IncludeDocProps: false,
                        KeepIRM: true, CreateBookmarks: WdExportCreateBookmarks.wdExportCreateNoBookmarks,
                        DocStructureTags: true, BitmapMissingFonts: true, UseISO19005_1: false, FixedFormatExtClassPtr: ref missing);//导出PDF
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    return false;
                }
                finally
                {
                    if (document != null)
                    {
                        document.Close();
                    }

                    if (appication != null)
                    {
                        appication.Quit();
                    }
                }
                // Reached only when the export did not throw and the finally block has closed the
                // document and quit Word.
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(Log, ex);
                return false;
            }
        }
        #endregion


        #region 检查本机MAC
        /// <summary>
        /// 检查本机MAC
        /// </summary>
        public static string GetNetwordAdapter()
        {
            // Queries every WMI network adapter configuration and keeps the MAC of the last
            // IP-enabled adapter enumerated, so with two active adapters the second one wins. It
            // returns "" when no adapter is IP-enabled and "Unknow" on any WMI error.
            try
            {
                string AddressIP = string.Empty;
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    if ((bool)mo["IPEnabled"] == true)
                    {
                        AddressIP = mo["MacAddress"].ToString().Trim();
                        mo.Dispose();
                    }
                }
                return AddressIP;
            }
            catch
            {
                return "Unknow";
            }
        }
        #endregion

        #region 检查主板信息
        /// <summary>
        /// 获取主板信息
        /// </summary>
        public static string GetHardBoard()
        {
            try
            {
                // Returns the serial number of the first base board only; the break stops after
                // one instance. A null SerialNumber throws inside the try and yields "Unknow".
                string motherAddressIP = string.Empty; //存储读取的主板序列号
                ManagementClass mc = new ManagementClass("Win32_BaseBoard");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    motherAddressIP = mo.Properties["SerialNumber"].Value.ToString();
                    break;
                }
                return motherAddressIP;
            }
            catch
            {
                return "Unknow";
            }
        }
        #endregion

        #region 获取硬盘ID

        /// <summary>
        /// 获取硬盘ID
        /// </summary>
        public static string GetHardDiskId()
        {
            try
            {
                // Reads the Model property, not a serial number, and keeps the value from the last
                // drive enumerated. It returns "" when there are no drives.
                string HDid = string.Empty;
                ManagementClass mc = new ManagementClass("win32_DiskDrive");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    HDid = mo.Properties["Model"].Value.ToString();
                }
                return HDid;
            }
            catch
            {
                return "Unknow";
            }
        }


        #endregion


        #region 获取操作系统信息

        /// <summary>
        /// 获取操作系统信息
        /// </summary>
        public static string GetSystemOs()
        {
            // Joins the OS caption and the system type with a space, for example "Microsoft
            // Windows 10 Pro x64-based PC". Either part may be "Unknow".
            return GetSystemName() + " " + GetSystemType();
        }
        #endregion
        #region 获取操作系统名称
        /// <summary>
        /// 获取操作系统名称
        /// </summary>
        public static string GetSystemName()
        {
            try
            {
                // Runs two queries in turn. The Caption from Win32_OperatingSystem overwrites the
                // PartComponent from the first query, so the first value survives only when the
                // second query returns no rows.
                string strOsType = string.Empty;
                ManagementObjectSearcher mosDisk = new ManagementObjectSearcher("root" + @"\CIMV2", "SELECT PartComponent FROM Win32_SystemOperatingSystem");
                foreach (var VARIABLE in mosDisk.Get())
                {
                    var mo = (ManagementObject)VARIABLE;
                    strOsType = mo["PartComponent"].ToString();
                    continue;
                }
                mosDisk = new ManagementObjectSearcher("root" + @"\CIMV2", "SELECT Caption FROM Win32_OperatingSystem");
                foreach (var VARIABLE in mosDisk.Get())
                {
                    var mo2 = (ManagementObject)VARIABLE;
                    strOsType = mo2["Caption"].ToString();
                    continue;
                }
                return strOsType;
            }
            catch (Exception)
            {
                return "Unknow";
            }
        }

        #endregion
        #region 获取CPU序列 
        /// <summary>
        /// 获取CPU序列
        /// </summary>
        public static string GetCpuNumber()
        {
            // Unlike its neighbours this method has no try/catch, so WMI errors and a null
            // ProcessorId propagate to the caller. It returns the first processor's id, or "" when
            // there are no instances.
            ManagementClass mClass = new ManagementClass("Win32_Processor");
            var Uid = mClass.GetInstances();
            foreach (ManagementObject queryObj in Uid)
            {
                return queryObj.Properties["ProcessorId"].Value.ToString();
            }
            return "";
        }

        #endregion

        #region 获取操作系统类型

        /// <summary>
        /// 获取操作系统类型
        /// </summary>
        public static string GetSystemType()
        {
            try
            {
                // Keeps the SystemType of the last computer-system instance, normally the only
                // one.
                string strSystemType = string.Empty;
                ManagementClass mc = new ManagementClass("Win32_ComputerSystem");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    strSystemType = mo["SystemType"].ToString();
                }
                return strSystemType;
            }
            catch
            {
                return "Unknow";
            }
        }

        #endregion

        #region 获取客户端IP地址

        /// <summary>
        /// 获取客户端IP地址
        /// </summary>
        public static string GetClientInternetIpAddress2()
        {
            // Fetches a script-style reply and cuts out the JSON object between the first '{' and
            // the first '}'. For s = v={"cip":"a"}; the indexes are i=2 and j=12, so Substring(2,
            // 11) gives {"cip":"a"}, which Json.NET maps to Cip without regard to case.
            try
            {

                var url = "http://pv.sohu.com/cityjson";
                System.Net.WebRequest wr = System.Net.WebRequest.Create(url);
                wr.Timeout = 3000;
                wr.Method = "GET";
                wr.ContentType = "text/html;charset=UTF-8";
                var response = wr.GetResponse();
                var stream = response.GetResponseStream();
                // Decodes with Encoding.Default, the system ANSI code page, rather than UTF-8.
                var sr = new System.IO.StreamReader(stream ?? throw new InvalidOperationException(), System.Text.Encoding.Default);
                string s = sr.ReadToEnd();
                sr.Close();
                response.Close();
                var i = s.IndexOf('{');
                var j = s.IndexOf('}');
                s = s.Substring(i, j - i + 1);

                IpInforEx addRessStu = JsonConvert.DeserializeObject<IpInforEx>(s);
                // DeserializeObject returns null only for empty or literal-null content; malformed
                // JSON or a missing brace throws and falls through to "Unknow".
                if (addRessStu == null)
                {
                    WebRequest wr1 = WebRequest.Create(IPRequestUrl);
                    wr1.Timeout = 3000;
                    var responseStream = wr1.GetResponse();
                    System.IO.Stream stream1 = responseStream.GetResponseStream();
                    var sr1 = new StreamReader(stream1 ?? throw new InvalidOperationException(), System.Text.Encoding.UTF8);
                    string all = sr1.ReadToEnd();
                    IpInfor ipinfo = JsonConvert.DeserializeObject<IpInfor>(all);
                    // The fallback service's JSON is read through IpInfor, and only its Ip field
                    // is returned.
                    var result = ipinfo.Ip;
                    sr1.Close();
                    stream1.Close();
                    return result;
                }
                return addRessStu.Cip;
            }
            catch
            {
                // Any network, parsing or timeout failure, with 3-second limits on each request,
                // is reported as "Unknow" instead of throwing.
                return "Unknow";
            }
        }
        /// <summary>
        /// 获取公网ip地址
        /// </summary>
        public static string GetIPAdress()
        {
            // Returns the response body only if the whole body is a bare dotted IPv4 address. The
            // regex is anchored, so a trailing newline or extra text yields "". Empty bodies and
            // any failure are logged and thrown as one generic exception.
            string tempip = "";
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://ipservice.example/ipGet/ipAddr");
                request.Timeout = 5000;//设置超时为五秒

                HttpWebResponse _WebResponse = (HttpWebResponse)request.GetResponse();
                System.IO.StreamReader _StreamReader = new System.IO.StreamReader(_WebResponse.GetResponseStream(), System.Text.Encoding.UTF8);
                tempip = _StreamReader.ReadToEnd();
                _StreamReader.Close();
                _WebResponse.Close();
                if (!string.IsNullOrEmpty(tempip))
                {
                    if (IsValidIpV4Address(tempip))
                    {
                        return tempip;
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    // This throw is caught by the method's own catch and logged, and a new
                    // exception with the same message is thrown.
                    throw new Exception("获取公网ip地址失败！");
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("获取公网ip失败---{0}", ex));

                throw new Exception("获取公网ip地址失败！");
            }
        }

        /// <summary>
        /// 获取公网ip地址,并带上端口
        /// </summary>
        public static string GetIPAndPortAdress()
        {
            // Expects a body such as "a.b.c.d:port". Only the text before the first colon is
            // validated, and the full string with the port is returned.
            string tempip = "";
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://203.0.113.26:30393/ipGet/ipAddrAndPort");
                request.Timeout = 5000;//设置超时为五秒

                HttpWebResponse _WebResponse = (HttpWebResponse)request.GetResponse();

                System.IO.StreamReader _StreamReader = new System.IO.StreamReader(_WebResponse.GetResponseStream(), System.Text.Encoding.UTF8);
                tempip = _StreamReader.ReadToEnd();
                _StreamReader.Close();
                _WebResponse.Close();
                if (!string.IsNullOrEmpty(tempip))
                {
                    if (IsValidIpV4Address(tempip.Split(':')[0]))
                    {
                        return tempip;
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    throw new Exception("获取公网ip地址失败！");
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("获取公网ip失败---{0}", ex));

                throw new Exception("获取公网ip地址失败！");
            }
        }

        //验证是否是有效的ipv4地址
        private static bool IsValidIpV4Address(string ip)
        {
            string IpRegEx = "^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$";
            return Regex.IsMatch(ip, IpRegEx);
        }
      


        /// <summary>
        /// JSON shape of the fallback IP service reply; only Ip is read in this class.
        /// </summary>
        public class IpInfor
        {
            public string Ip { get; set; }
            public string Address { get; set; }
        }
        /// <summary>
        /// JSON shape of the first IP service reply; only Cip is read in this class.
        /// </summary>
        public class IpInforEx
        {
            public string Cip { get; set; }
            public string Cid { get; set; }
            public string Cname { get; set; }
        }
        /// <summary>
        /// 获取公网ip地址
        /// </summary>
        public static string GetIPAdressList()
        {
            // Calls the same endpoint as GetIPAdress but returns the non-empty body as-is, with no
            // IPv4 check, so it may hold a list or other text.
            string tempip = "";
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://ipservice.example/ipGet/ipAddr");
                request.Timeout = 5000;//设置超时为五秒

                HttpWebResponse _WebResponse = (HttpWebResponse)request.GetResponse();
                System.IO.StreamReader _StreamReader = new System.IO.StreamReader(_WebResponse.GetResponseStream(), System.Text.Encoding.UTF8);
                tempip = _StreamReader.ReadToEnd();
                _StreamReader.Close();
                _WebResponse.Close();
                if (!string.IsNullOrEmpty(tempip))
                {
                    return tempip;
                }
                else
                {
                    throw new Exception("获取公网ip地址失败！");
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("获取公网ip失败---{0}", ex));

                throw new Exception("获取公网ip地址失败！");
            }
        }

        #endregion

        #region 赋予权限
        /// <summary>
        /// 赋予权限
        /// </summary>
        public static void SetSe(string dirPath)
        {
            // Adds two allow rules to the folder's ACL: full control for the current Windows user
            // and read-and-execute for the "Users" group. The caller needs permission to change
            // the ACL, and any failure propagates.
            DirectoryInfo dInfo = new DirectoryInfo(dirPath);
            DirectorySecurity dSecurity = dInfo.GetAccessControl(AccessControlSections.All);

            // ContainerInherit with ObjectInherit and PropagationFlags.None makes both rules apply
            // to the folder itself and to every subfolder and file beneath it.
            InheritanceFlags sd = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
            FileSystemAccessRule fsar = new FileSystemAccessRule(System.Security.Principal.WindowsIdentity.GetCurrent().User, FileSystemRights.FullControl, sd, PropagationFlags.None, System.Security.AccessControl.AccessControlType.Allow);
            FileSystemAccessRule fsaru = new FileSystemAccessRule("Users", FileSystemRights.ReadAndExecute, sd, PropagationFlags.None, System.Security.AccessControl.AccessControlType.Allow);
            bool isModified = false;
            // AccessControlModification.Add merges each rule with any matching existing rule
            // instead of replacing the ACL; nothing is written until SetAccessControl.
            dSecurity.ModifyAccessRule(AccessControlModification.Add, fsar, out isModified);
            dSecurity.ModifyAccessRule(AccessControlModification.Add, fsaru, out isModified);
            dInfo.SetAccessControl(dSecurity);
        }
        #endregion 

        #region 赋予的客户端工具快捷方式进行标记
        /// <summary>
        /// 赋予的客户端工具快捷方式进行标记
        /// </summary>
        /// <param name="tempPath">模板路径</param>
        public static string SetToolIdNumber(string tempPath)
        {
            //查找模板中的配置
            var projectName = Assembly.GetEntryAssembly()?.GetName().Name;
            // tempPath must end with a separator, because version.ini is appended directly. If the
            // file is missing, the method returns "" without touching the registry.
            var str = tempPath + "version.ini";
            if (File.Exists(str))
            {
                Ini versionSection = new Ini(str);
                // Reads the area code, area name, alias and version number from version.ini. These
                // four values become nested key names, so an empty value gives an empty path
                // segment.
                string areaCode = versionSection.ReadValue("areano", "softversion");
                Log.Info("地区编码" + areaCode);
                string areaName = versionSection.ReadValue("areaname", "softversion");
                Log.Info("地区名称" + areaName);
                string aliasName = versionSection.ReadValue("aliasname", "softversion");
                Log.Info("软件别名" + aliasName);
                string versionNo = versionSection.ReadValue("versionno", "softversion");
                Log.Info("版本号" + versionNo);

                if (!string.IsNullOrEmpty(projectName))
                {
                    RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\zenvebex\\" + projectName + "\\" + areaCode + "\\" + areaName + "\\" + aliasName + "\\" + versionNo + "\\uid", true);
                    var uidList = rk?.GetSubKeyNames();
                    //默认不读取换机
                    if (uidList == null || uidList.Length == 0)
                    {
                        // With no ids registered, a new one is made. Guid format "N" is 32 hex
                        // digits with no dashes.
                        var guidNumber = Guid.NewGuid().ToString("N");
                        //创建注册表信息
                        RegistryKey createrk = Registry.LocalMachine.CreateSubKey("SOFTWARE\\zenvebex\\" + projectName + "\\" + areaCode + "\\" + areaName + "\\" + aliasName + "\\" + versionNo + "\\uid\\" + guidNumber);
                        //设置运行环境路径信息
                        if (createrk != null)
                        {
                            string path = Path.Combine(AppDir, "quavaria.exe");
                            createrk.SetValue("path", path, RegistryValueKind.String);

                            //给创建文件增加创建日期等
                            var date = DateTime.Now.Date;
                            // DateTime.Now.Date is local midnight, so converting to UTC shifts it
                            // by the zone offset. In UTC+8 today's midnight is stored as the
                            // previous day at 16:00.
                            var utcdate = date.ToUniversalTime();
                            var filedata = utcdate.ToString();
                            createrk.SetValue("data", filedata, RegistryValueKind.String);
                            createrk.Close();
                            return guidNumber;
                        }
                        else
                        {
                            return "";
                        }
                    }
                    else if (uidList.Length == 1)
                    {
                        var idstr = uidList[0];
                        RegistryKey regRkKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\zenvebex\\" + projectName + "\\" + areaCode + "\\" + areaName + "\\" + aliasName + "\\" + versionNo + "\\uid\\" + idstr, true);
                        // regRkKey is opened by the subkey name just listed, so it is expected to
                        // exist here.
                        object path1 = regRkKey.GetValue("path");
                        var path = Path.Combine(AppDir, "quavaria.exe");
                        //判断这个信息是否存在，如果存在
                        if (path1 != null)
                        {
                            //应用安装的目录地址不一致，说明可能是换电脑设置
                            if (!path1.ToString().Equals(path))
                            {
                                var guidNumber = Guid.NewGuid().ToString("N");
                                //创建注册表信息
                                RegistryKey createrk = Registry.LocalMachine.CreateSubKey("SOFTWARE\\zenvebex\\" + projectName + "\\" + areaCode + "\\" + areaName + "\\" + aliasName + "\\" + versionNo + "\\uid\\" + guidNumber);
                                //设置运行环境路径信息
                                createrk.SetValue("path", path, RegistryValueKind.String);

                                //给创建文件增加创建日期等
                                var date = DateTime.Now.Date;
                                var utcdate = date.ToUniversalTime();
                                var filedata = utcdate.ToString();
                                createrk.SetValue("data", filedata, RegistryValueKind.String);
                                createrk.Close();
                                
                                return guidNumber;
                            }
                            else
                            {
                                // Same install location as recorded, so the existing id is
                                // returned unchanged.
                                regRkKey.Close();
                                return idstr;
                            }
                        }
                        else
                        {
                            // The id exists but has no "path" value, so a fresh id with the
                            // current path is registered instead of repairing the old one.
                            var guidNumber = Guid.NewGuid().ToString("N");
                            //创建注册表信息
                            RegistryKey createrk = Registry.LocalMachine.CreateSubKey("SOFTWARE\\zenvebex\\" + projectName + "\\" + areaCode + "\\" + areaName + "\\" + aliasName + "\\" + versionNo + "\\uid\\" + guidNumber);
                            //设置运行环境路径信息
                            createrk.SetValue("path", path, RegistryValueKind.String);

                            //给创建文件增加创建日期等
                            var date = DateTime.Now.Date;
                            var utcdate = date.ToUniversalTime();
                            var filedata = utcdate.ToString();
                            createrk.SetValue("data", filedata, RegistryValueKind.String);
                            createrk.Close();

                            return guidNumber;
                        }
                    }
                    else
                    {
                        // With several ids, the first one whose stored path equals the current
                        // executable path is returned. For instance, ids for C:\old\ and D:\app\
                        // under a D:\app\ install return the second one.
                        var numberid = "";
                        var path = Path.Combine(AppDir, "quavaria.exe");
                        //组合使用注册表信息
                        foreach (var idstr in uidList)
                        {
                            RegistryKey regRkKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\zenvebex\\" + projectName + "\\" + areaCode + "\\" + areaName + "\\" + aliasName + "\\" + versionNo + "\\uid\\" + idstr, true);
                            if (regRkKey != null)
                            {
                                object path1 = regRkKey.GetValue("path");
                                // path1 is a boxed string, so Equals compares text,
                                // case-sensitively.
                                if (path1 != null && path1.Equals(path))
                                {
                                    regRkKey.Close();
                                    numberid = idstr;
                                    break;
                                }
                            }
                        }
                        //应用安装的目录地址不一致，说明可能是换电脑设置
                        if (string.IsNullOrEmpty(numberid))
                        {
                            var guidNumber = Guid.NewGuid().ToString("N");
                            //创建注册表信息
                            RegistryKey createrk = Registry.LocalMachine.CreateSubKey("SOFTWARE\\zenvebex\\" + projectName + "\\" + areaCode + "\\" + areaName + "\\" + aliasName + "\\" + versionNo + "\\uid\\" + guidNumber);
                            if (createrk != null)
                            {
                                //设置运行环境路径信息
                                createrk.SetValue("path", path, RegistryValueKind.String);

                                //给创建文件增加创建日期等
                                var date = DateTime.Now.Date;
                                var utcdate = date.ToUniversalTime();
                                var filedata = utcdate.ToString();
                                createrk.SetValue("data", filedata, RegistryValueKind.String);
                                createrk.Close();
                                return guidNumber;
                            }
                        }
                        //使用创建的文件路径信息
                        else
                        {
                            return numberid;
                        }
                        // Reached only when CreateSubKey returns null in the several-ids branch.
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }
        #endregion



        /// <summary>
        /// Public flag that nothing in this class reads or writes.
        /// </summary>
        public static bool SignatureIsInit = false;
    }
}
