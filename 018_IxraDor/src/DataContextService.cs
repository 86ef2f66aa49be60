/*
 * Opens, saves and releases bid project files. CreateDataContext loads a file on a background task
 * while a modal loading page blocks the caller. An unencrypted file is unpacked inside the task;
 * for an encrypted one, the task picks and checks a CA service, which opens the file after the
 * dialog returns, followed by a format version check. ReleaseBidFile saves, validates, encrypts
 * with a CA service chosen from JmClass and validates the output; on the ESignCA path it can also
 * write a PMCA-encrypted copy whose extension comes from Config.ini.
 */
using System;
using System.IO;
using PMSCommonApi.CA;
using PMSExtensions;
using PMSExtensions.Context;
using PMSFramework.Service;
using PMSFramework.Utils;
using ServiceContract.drarolia.Consts;
using ServiceContract.drarolia.FileValidation;
using ServiceContract.drarolia.Public;
using ServiceContract.drarolia.tb;
using ServiceContract.drarolia.zb;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using WPF.PMSUI.views;
using WPF.PMSUI.WaitControl;
using FileStatus = ServiceContract.drarolia.Public.FileStatus;

namespace IxraDor
{
    internal class DataContextService : ITbDataContextBuilder
    {
        /// <summary>
        /// Loading dialog shared by the calling thread and the background task; each return inside
        /// the task closes it first, which is what lets ShowDialog return.
        /// </summary>
        private LoadingPage Tip { get; set; }

        private static readonly log4net.ILog Log =
           log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()
                   .DeclaringType);


        /// <summary>
        /// The active workbench cast with as, so this is null when the workbench is not a Window;
        /// it becomes the owner of the loading page.
        /// </summary>
        private Window GetActiveWind()
        {
            return PlatFormHelper.GetActiveWorkBench(BundleActivator.BundleContext) as Window;
        }



        /// <summary>
        /// Returns null on any failure; otherwise the returned context is marked NoCreyptFile or
        /// CreyptFile. bidFileInfor, caSvr and dataContext are captured by the task lambda, so the
        /// encrypted-file steps after the dialog can use what the task produced.
        /// </summary>
        public ITbDataContext CreateDataContext(string rootpath, string filename)
        {
            BidFileInfor bidFileInfor = null;
            ICaService caSvr = null;
            TbDataContext dataContext = null;
            this.Tip = new LoadingPage(this.GetActiveWind(), false);
            this.Tip?.SetProgress(0,"");
            // The task is created unstarted and only started just before ShowDialog, once the
            // loading page exists.
            var task = new Task<ITbDataContext>(() =>
            {
              try
              {
                // Resets the file's attributes to Normal, clearing read-only, before the file is
                // loaded.
                File.SetAttributes(filename, FileAttributes.Normal);
                using (var fileDoc = new FileDoc())
                {
                    dataContext = new TbDataContext(AppHelper.AppTemporaryDir, filename);
                    // LoadFromFile fills bidFileInfor through an out parameter; a null result
                    // selects the unpack path and a non-null one the CA path below.
                    fileDoc.LoadFromFile(filename, out bidFileInfor);
                    if (bidFileInfor == null)//即未加密
                    {
                        if (!TbDataContextHelper.Un7ZProject(dataContext))
                        {
                            BundleActivator.Log.Error("无效文件类型!");
                            this.Tip?.Close();
                            return null;//代表无效的文件
                        }
                        dataContext.BidFileType = BidFileType.NoCreyptFile;
                        this.Tip?.Close();
                        return dataContext;
                    }

                    //服务工厂初始化
                    var rs = BundleActivator.BundleContext.GetServiceReference<ICaServiceFactory>();
                    var factory = BundleActivator.BundleContext.GetService<ICaServiceFactory>(rs);
                    if (factory == null)
                    {
                        BundleActivator.Log.Error("获取CA工厂失败!");
                        this.Tip?.Close();
                        return null;
                    }

                    // Only the three listed type names count as built-in; any other FileCryptType
                    // also has to pass the certificate serial number check further down.
                    var cacom = bidFileInfor.FileCryptType;
                   bool iscom = (cacom.Equals("PMCA") || cacom.Equals("PMCA_LH")||cacom.Equals("CAHelper"));//是否是内置的加密方式


                    //业务服务初始化
                    caSvr = factory.CreateCaService(cacom);
                    if (caSvr == null)
                    {
                        BundleActivator.Log.Error("CA服务不存在!");
                        this.Tip?.Close();
                        return null;
                    }

                    //获取和Ca服务交互对象
                    if (!caSvr.Init() || !caSvr.SelectCaCert())
                    {
                        BundleActivator.Log.Error("未找到CA锁!");
                        this.Tip?.Close();
                        return null;
                    }

                    if (!iscom)
                    {
                        //需要设备验证
                        var readSn = caSvr.GetCertSerialNumber();
                        //序列号不一致直接退出
                        if (!string.IsNullOrEmpty(PmsConsts.CaSnValue) && !readSn.Equals(PmsConsts.CaSnValue))
                        {
                            BundleActivator.Log.Error($"加密序列号与锁序列号不一致，请确认插入的锁是否正确！投标文件中：[{PmsConsts.CaSnValue}]----插入的CA锁[{readSn}]");
                           Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,new System.Action(
                               () =>
                               {
                                   BZMessageBoxEx.Error($"加密序列号与锁序列号不一致，请确认插入的锁是否正确！投标文件中：[{PmsConsts.CaSnValue}]----插入的CA锁[{readSn}]",null);
                               }
                           ));
                            this.Tip?.Close();
                            return null;
                        }

                    }
                   

                    // Files whose status is Zbdoc are refused here, even after the CA checks above
                    // have passed.
                    if (bidFileInfor.FileStatus == FileStatus.Zbdoc)
                    {
                        BundleActivator.Log.Error("非投标文件类型!");
                        this.Tip?.Close();
                        return null;
                    }

                    //开始执行逻辑
                    if (!Directory.Exists(AppHelper.AppTempCopeDir))
                    {
                        BundleActivator.Log.Error(AppHelper.AppTempCopeDir);
                       Directory.CreateDirectory(AppHelper.AppTempCopeDir);
                    }

                    // The bid file is copied under a GUID name in AppTempCopeDir, overwriting any
                    // file of that name, and bidFileInfor is pointed at the copy, so OpenTbFile
                    // later works on the copy and not on the user's file.
                    var pathTemp = Path.Combine(AppHelper.AppTempCopeDir, Guid.NewGuid().ToString());
                    File.Copy(bidFileInfor.FileName, pathTemp, true);
                    bidFileInfor.FileName = pathTemp;
                    dataContext.BidFileType = BidFileType.CreyptFile;

                    this.Tip?.Close();
                    return dataContext;
                }
              }
              catch (Exception ex)
              {
                  // Any exception inside the task is logged, closes the dialog and turns into a
                  // null result, so it reaches the caller as null and not through task.Result.
                  BundleActivator.Log.Error(string.Format("打开文件失败!{0}", ex));
                  this.Tip?.Close();
                  return null;
              }
            });
            task.Start();
            // Blocks until the task closes the page; task.Result below still waits for the task's
            // return value.
            this.Tip?.ShowDialog("正在打开文件...");
            // Only an encrypted file goes on to OpenTbFile with the CA service the task selected,
            // and then to the version check; an unencrypted context is returned as the task built
            // it.
            if (task.Result != null && dataContext.BidFileType== BidFileType.CreyptFile)
            {
                if (!TbDataContextHelper.OpenTbFile(bidFileInfor, dataContext, caSvr))
                {
                    BundleActivator.Log.Error("打开文件失败" + filename);
                    this.Tip?.Close();
                    return null;
                }
                if (!CheckVerson(dataContext.TemporaryPath))
                {
                    this.Tip?.Close();
                    return null;
                }
            }
            return task.Result;
        }

        /// <summary>
        /// 读取配置文件<Version/>
        /// </summary>
        /// <param name="temPath"></param>
        /// <returns></returns>
        private bool CheckVerson(String temPath)
        {
            // Passes only when the tfileformat value in the version section of the project's
            // version.ini equals, as a string, the same value in the application's own version
            // file. If reading throws, for example because the file is missing, the error is
            // logged and the check passes.
            try
            {

                Ini ini = new Ini(temPath + "\\version.ini");
                string inifileformat = ini.ReadValue("version", "tfileformat");
                string dllfileformat = new Ini(AppHelper.AppversionPath).ReadValue("version", "tfileformat");
                if (!dllfileformat.Equals(inifileformat))
                {
                    BundleActivator.Log.Error("文件版本"+inifileformat+"与软件版本"+ dllfileformat + "不一致!");
                    return false;
                } else
                {
                    return true;
                }

            }
            catch (Exception exc)
            {
                BundleActivator.Log.Error(string.Format("配置文件不存在!{0}", exc));
                return true;
            }

        }

        /// <summary>
        /// Builds a context from an IZbDataContext without loading a file or using any CA service,
        /// and marks it NoCreyptFile.
        /// </summary>
        public ITbDataContext CreateDataContext(IZbDataContext zbDataContext, string filename)
        {
            var dataContext = new TbDataContext(zbDataContext, AppHelper.AppTemporaryDir, filename);
            dataContext.BidFileType = BidFileType.NoCreyptFile;
            return dataContext;
        }
        /// <summary>
        /// Reads the TBFile key of the SaveAsExt section. An empty string, which is also what a
        /// read error gives, means ReleaseBidFile writes no second file.
        /// </summary>
        private string GetTbSaveFileExt(string file)
        {
            Ini ini = new Ini(file);
            try
            {
                return ini.ReadValue("SaveAsExt", "TBFile");
            }
            catch (Exception inie)
            {
                BundleActivator.Log.Error(inie);
                return "";
            }
        }

        public PackFileType GetFileType(string filename)
        {
            return TbDataContextHelper.GetFileType(filename);
        }

        /// <summary>
        /// Writes the released bid file to filename and returns false if any step fails. While this
        /// runs, tbDataContext.FileName points at a working archive, so every cleanup branch
        /// deletes that archive and not the output; the exception path logs the error and deletes
        /// it too.
        /// </summary>
        public bool ReleaseBidFile(ITbDataContext tbDataContext, string filename)
        {
            try
            {
                #region 保存文件

                var saveFileName = filename;//最终要保存的FileName

                //1.生成压缩包
                var tempCopeDir = AppHelper.AppTempCopeDir;

                var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filename);

                // Example: a filename of D:\bids\A.xyz gives a working archive named A.tmp inside
                // AppTempCopeDir.
                var filenametemp = Path.Combine(tempCopeDir, fileNameWithoutExtension) + ".tmp";
                tbDataContext.FileName = filenametemp;


                //保存项目数据
                //2.保存tbDataContext中的数据
                if (!SaveDataContextUseBuild(tbDataContext))
                    return false;

                //加密前业务逻辑验证
                if (!ValidateFileBeforeEncrypt(tbDataContext))
                {
                    return false;
                }

                //加密投标文件
                var jmclass = tbDataContext.JmClass;
                // Every JmClass other than PMCA is encrypted as ESignCA, so PMCA_LH and CAHelper
                // map there as well, and iscom below is true only for PMCA.
                if (!jmclass.Equals("PMCA"))
                {
                    jmclass = "ESignCA";
                }


                // Bidder name taken from the build configuration: the summary title with token
                // NodeTokenTb, its first item, then the child item with token TokenTbr. A null at
                // any ?. step makes tbr null.
                var tbr =
                    tbDataContext?
                                .BulidConfiguration?
                                .Summarys?
                                .SummaryTitleList?
                                .Find(a => a.Token.Equals(PmsConsts.NodeTokenTb))?
                                .SummaryItemList[0]?
                                .SummaryItemList?
                                .Find(a => a.Token.Equals(PmsConsts.TokenTbr))?
                                .Value;

                var svrFactory = BundleActivator.BundleContext.GetServiceReference<ICaServiceFactory>();
                var factory = BundleActivator.BundleContext.GetService<ICaServiceFactory>(svrFactory);

              
                var caService = factory.CreateCaService(jmclass);
                if (caService == null)
                {
                    BundleActivator.Log.Error("获取CA服务失败!");
                    return false;
                }

                var iscom = (jmclass.Equals("PMCA") || jmclass.Equals("PMCA_LH") || jmclass.Equals("CAHelper"));
                // On the ESignCA path, a certificate must be found and its name must equal the
                // bidder name. Its serial number and validity end are then stored in
                // PmsConsts.ValidationInfo before encryption.
                if (!iscom)
                {
                    //初始化成功-通过init进行初始化
                    if (!caService.Init() || !caService.SelectCaCert())
                    {
                        BundleActivator.Log.Error("未找到CA锁!");
                        BZMessageBoxEx.Error($"证书初始化失败！请检查CA锁！", BundleActivator.GetMainWindow());
                        return false;
                    }

                    //获取ca锁中的投标人信息和允收保存的投标人信息进行比较
                    var tcertname = caService.GetCertificateName();
                    //投标人与CA锁中的姓名不匹配
                    if (!tcertname.Equals(tbr))
                    {
                        BundleActivator.Log.Error($"CA锁中投标单位名称[{tcertname}]与项目信息中投标单位名称[{tbr}]不一致");
                        BZMessageBoxEx.Error($"CA锁中投标单位名称[{tcertname}]与项目信息中投标单位名称[{tbr}]不一致!", null);
                        return false;
                    }

                    // Each key is removed before it is added, so Add always inserts into a key
                    // that is absent and the newest certificate's values replace earlier ones.
                    if (PmsConsts.ValidationInfo.ContainsKey(PmsConsts.CaSnToken))
                    {
                        PmsConsts.ValidationInfo.Remove(PmsConsts.CaSnToken);
                    }

                    PmsConsts.ValidationInfo.Add(PmsConsts.CaSnToken, caService.GetCertSerialNumber());
                    caService.GetValidPeriodTo(out var validperiodtoString);

                    if (PmsConsts.ValidationInfo.ContainsKey(PmsConsts.CaValidToken))
                    {
                        PmsConsts.ValidationInfo.Remove(PmsConsts.CaValidToken);
                    }

                    PmsConsts.ValidationInfo.Add(PmsConsts.CaValidToken, validperiodtoString);
                }

                // Encryption to saveFileName and the after-encrypt validation form one
                // short-circuit chain; the validation runs only if encryption succeeded, and any
                // failure deletes the working archive.
                var status = TbDataContextHelper.SaveTbFile(tbDataContext,caService,jmclass,tbr,saveFileName)
                             &&ValidateFileAfterEncrypt(tbDataContext, saveFileName);
                if (!status)
                {
                    //执行删除内部tmp操作
                    if (System.IO.File.Exists(tbDataContext.FileName))
                        System.IO.File.Delete(tbDataContext.FileName);
                    return false;
                }

                //生成成功生成其他文件
                if (!iscom)
                {
                    var filePath = tbDataContext.TemporaryPath + Path.DirectorySeparatorChar + "Config.ini";
                    var tbExt = this.GetTbSaveFileExt(filePath);
                    if (!tbExt.Equals(""))
                    {
                        var caService1 = factory.CreateCaService("PMCA");

                        tbDataContext.FileName = Path.ChangeExtension(tbDataContext.FileName, tbExt);
                        var saveFileName1 = Path.ChangeExtension(saveFileName, tbExt);

                        status = SaveDataContextUseBuild(tbDataContext)
                                 && ValidateFileBeforeEncrypt(tbDataContext) &&
                            TbDataContextHelper.SaveTbFile(
                                tbDataContext, caService1, "PMCA",
                                tbr, saveFileName1)
                                 && ValidateFileAfterEncrypt(tbDataContext, saveFileName1);

                        // If the second file fails, its working archive is deleted and false is
                        // returned even though the first file was written; on success, FileName is
                        // left pointing at the second output.
                        if (!status)
                        {
                            //执行删除内部tmp操作
                            if (System.IO.File.Exists(tbDataContext.FileName))
                                System.IO.File.Delete(tbDataContext.FileName);
                        }
                        else
                        {
                            //前提是上层业务文件生成成功
                            tbDataContext.FileName = saveFileName1;
                        }
                    }
                }

                return status;

                #endregion
            }
            catch (Exception e)
            {
                BundleActivator.Log.Error(string.Format("投标文件生成失败！原因：{0}", e));
                //执行删除内部tmp操作
                if (System.IO.File.Exists(tbDataContext.FileName))
                    System.IO.File.Delete(tbDataContext.FileName);
                return false;
            }
        }

        public bool SaveDataContext(ITbDataContext dataContext)
        {
            return TbDataContextHelper.SaveProject(dataContext);
        }

        public bool SaveDataContextUseBuild(ITbDataContext dataContext)
        {
            return TbDataContextHelper.SaveProjectUseBuild(dataContext);
        }

        /// <summary>
        /// Runs the validator registered under the before-encrypt token on the context's current
        /// FileName, which inside ReleaseBidFile is the working archive. With no validator
        /// registered the check passes; a failure shows an info box and logs the validator's
        /// message.
        /// </summary>
        public bool ValidateFileBeforeEncrypt(ITbDataContext dataContext)
        {
            BundleActivator.Log.Debug("开始加密前验证");
            var tbFileValidationService = PlatFormHelper.GetServiceByToken<ITbFileValidationService>(
                BundleActivator.BundleContext, "PmsTbFileValidationServiceBeforeEncrypt");
            var status = tbFileValidationService?.Validate(dataContext.FileName, ContextHelper.BackgroundContext()) ?? true;
            if (status)
            {
                return true;
            }
            else
            {
                BZMessageBoxEx.Info("生成的已加密投标文件验证失败，请重新生成！", null);
                BundleActivator.Log.Error("投标文件压缩包验证失败！" + tbFileValidationService?.GetErrorMessage());
                return false;
            }
        }

        /// <summary>
        /// Same as ValidateFileBeforeEncrypt but uses the after-encrypt token, and validates
        /// fileName when one is given instead of the context's FileName.
        /// </summary>
        public bool ValidateFileAfterEncrypt(ITbDataContext dataContext, string fileName = null)
        {
            BundleActivator.Log.Debug("开始加密后验证");
            var tbFileValidationService =
                PlatFormHelper.GetServiceByToken<ITbFileValidationService>(
                    BundleActivator.BundleContext, "PmsTbFileValidationServiceAfterEncrypt");
            var status = tbFileValidationService?.Validate(fileName ?? dataContext.FileName, ContextHelper.BackgroundContext()) ?? true;
            if (status)
            {
                return true;
            }
            else
            {
                BZMessageBoxEx.Info("生成的已加密投标文件验证失败，请重新生成！", null);
                BundleActivator.Log.Error("投标文件验证失败！" + tbFileValidationService?.GetErrorMessage());
                return false;
            }
        }
    }
}
