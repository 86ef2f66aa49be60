/*
 * Holds the working state of one package unpacked into TemporaryPath. Several XML configurations
 * are read from that folder lazily, on first property access, and Save writes them back both there
 * and into a separate BuildPath folder. Each lazy getter calls its Init method only while its
 * field is null. A missing file gives an empty default, except for the template config and, when
 * the application has none either, the input-interface config; these stay null and are retried on
 * the next read. BidFileType decides which check and report paths go into the shared AppHelper
 * statics, whether review settings are loaded and saved, and how the build copy is made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using PMSFramework.Utils;
using ServiceContract.drarolia;
using ServiceContract.drarolia.Consts;
using ServiceContract.drarolia.Public;
using ServiceContract.drarolia.Rate;
using ServiceContract.drarolia.zb;
using ServiceContract.drarolia.zb.Review;

namespace PMSZBService
{
    class ZbDataContext : IZbDataContext
    {
        private Configuration _cfg;
        private DenominatedConfig _inputInterface;
        private ServiceContract.drarolia.InputSSWC.QdConfig _qdConfig;
        private ServiceContract.drarolia.InputSSWC.Data.RateIncludedConfig _rateConfig;
        private ServiceContract.drarolia.tb.BusConf _busConfConfig;
        private BidFileType _bidFileTpye;
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private ZbReviewConfiguration _reviewCfg;

        public bool IsConstructionPrj { get; set; } = true;

        private string RootPath { get; set; }

        /// <summary>
        /// Starts a new package: TemporaryPath and BuildPath are two fresh GUID-named folders under
        /// rootpath. Nothing is loaded here, so Configuration stays null until a template file
        /// exists in TemporaryPath and the property is read.
        /// </summary>
        public ZbDataContext(string rootpath, string filename)
        {
            RootPath = rootpath;
            FileName = filename;

            TemporaryPath = Path.Combine(RootPath, Guid.NewGuid().ToString());
            if (!Directory.Exists(TemporaryPath))
            {
                Directory.CreateDirectory(TemporaryPath);
            }

            BuildPath = Path.Combine(RootPath, Guid.NewGuid().ToString());
            if (!Directory.Exists(BuildPath))
            {
                Directory.CreateDirectory(BuildPath);
            }
  
            
        }

        /// <summary>
        /// Opens an already unpacked package. The given folder becomes TemporaryPath and its
        /// template is read at once, while build output goes to a new GUID folder under the
        /// application temp directory. FileName is not set, so ProjectName returns null until it is
        /// assigned.
        /// </summary>
        public ZbDataContext(string unzippath)
        {
            TemporaryPath = unzippath;
            BuildPath = Path.Combine(AppHelper.AppTemporaryDir, Guid.NewGuid().ToString());
            if (!Directory.Exists(BuildPath))
            {
                Directory.CreateDirectory(BuildPath);
            }

            InitCfg();
        }

        private void InitCfg()
        {
            // A missing template file leaves _cfg null, so the Configuration getter tries again on
            // every read.
            var configpath = Path.Combine(TemporaryPath, PmsConsts.ZbTemplateFile);
            if (!File.Exists(configpath))
            {
                _cfg = null;
                return;
            }

            _cfg = XmlSerializerHelper.XmlDeserializeFromFile<Configuration>(configpath, System.Text.Encoding.UTF8, true);

//如果存在工程特征表 则读取
            var showfeexmlpath = Path.Combine(TemporaryPath, PmsConsts.ShowFeexmlPath);

            if (File.Exists(showfeexmlpath))
            {
                
                // Assigns a static on PmsConsts, so the feature table is shared process-wide and
                // replaced by whichever context loads last. It is read only when the template file
                // exists.
                PmsConsts.ShowFeexml =
                    XmlSerializerHelper.XmlDeserializeFromFile<ArrayOfPmsShowFee>(showfeexmlpath, System.Text.Encoding.UTF8, true);
            }

//添加标准唱标方案
            try
            {
                // Looks for the custom calling item under the first summary item of the title
                // whose token is FileZbToken. If that title is missing or has no items, the chain
                // throws and the catch below logs it, leaving _cfg loaded but without the item.
                var find = _cfg.Summarys.SummaryTitleList
                    .Find(a => a.Token.Equals(PmsConsts.FileZbToken))
                    .SummaryItemList[0]
                    .SummaryItemList.Find(a => a.Token.Equals(PmsConsts.TokenTbPrjSingerPolicy));

                // Both branches add the same item and differ only in DisplayName: the Tb display
                // name when the first summary title reads "控制价部分", the zb one otherwise. An
                // existing item is kept as it is, so reloading a saved template does not duplicate
                // it.
                if (_cfg.Summarys.SummaryTitleList[0].Text.Equals("控制价部分"))
                {
                    if (find == null)
                    {
                        _cfg.Summarys.SummaryTitleList
                            .Find(a => a.Token.Equals(PmsConsts.FileZbToken))
                            .SummaryItemList[0].SummaryItemList.Add(new SummaryItem()
                            {
                                Text = "自定义唱标",
                                Token = PmsConsts.TokenTbPrjSingerPolicy,
                                Kind = "string",
                                Required = "0",
                                Visible = "1",
                                Value = "自定义方案",
                                DisplayName = PmsConsts.TbSummaryItemDisplayName
                            });
                    }
                }
                else
                {
                    if (find == null)
                    {
                        _cfg.Summarys.SummaryTitleList
                            .Find(a => a.Token.Equals(PmsConsts.FileZbToken))
                            .SummaryItemList[0].SummaryItemList.Add(new SummaryItem()
                            {
                                Text = "自定义唱标",
                                Token = PmsConsts.TokenTbPrjSingerPolicy,
                                Kind = "string",
                                Required = "0",
                                Visible = "1",
                                Value = "自定义方案",
                                DisplayName = PmsConsts.zbSummaryItemDisplayName
                            });
                    }
                }
            }
            catch (Exception ex)
            {
                BundleActivator.Log.Error(ex);
            }
        }

        private void InitRate()
        {
            // A missing rate file gives an empty default instead of null, which keeps the getter
            // from rereading the disk; InitQdConfig and InitBusConfConfig follow the same pattern.
            var configpath = Path.Combine(TemporaryPath, PmsConsts.RateConfig);
            if (!File.Exists(configpath))
            {
                _rateConfig = new ServiceContract.drarolia.InputSSWC.Data.RateIncludedConfig();
                return;
            }
            _rateConfig = ServiceContract.drarolia.InputSSWC.Data.RateIncludedConfigHelper.LoadRateIncludedConfig(configpath);
        }
        private void InitQdConfig()
        {
            var configpath = Path.Combine(TemporaryPath, AppHelper.QdConfig);
            if (!File.Exists(configpath))
            {
                _qdConfig = new ServiceContract.drarolia.InputSSWC.QdConfig();
                return;
            }
            _qdConfig = ServiceContract.drarolia.InputSSWC.TwoJjQdConfigHelper.LoadQdConfig(configpath);
        }

        private void InitInputInterfaceConfig()
        {
            // There are two sources: the package's own input-interface file or, when that file is
            // absent, the config held by AppHelper.AppBusZbdata. If neither exists,
            // _inputInterface stays null and every read of InputInterfaceConfig retries.
            var path = Path.Combine(TemporaryPath, PmsConsts.InputInterfaceConfPath);

            if (!File.Exists(path))
            {
                //直接复制 如果系统的配置文件存在 且标文件配置文件不存在
                if (AppHelper.AppBusZbdata != null)
                {
                    _inputInterface = new DenominatedConfig();
                    // The instance created above is replaced at once by the application-level
                    // config. This branch sets no check or report paths.
                    _inputInterface = AppHelper.AppBusZbdata.InputInterfaceConfig;

                }
            }
            else
            {
                InputInterface inp;
                try
                {
                    // The file may hold a full DenominatedConfig or a single InputInterface. If
                    // the first load throws, the file is read as one InputInterface and added to a
                    // new DenominatedConfig.
                    _inputInterface = DenominatedConfigHelper.LoadDenominatedConfig(path);
                }
                catch (Exception)
                {
                    inp = new InputInterface();
                    _inputInterface = new DenominatedConfig();

                    inp = XmlSerializerHelper.XmlDeserializeFromFile<InputInterface>(path, System.Text.Encoding.UTF8, true);

                    _inputInterface.InputInterfaces.Add(inp);

                }

              

              
                // Points the shared AppHelper check-config and report paths at the Kzj files for
                // 控制价 and 控制价单位工程, and at the Zb files for every other type. Both are resolved
                // under AppDir from the first InputInterfaces entry, which must therefore exist.
                // The switch uses whatever type is set when the config is first read.
                switch (_bidFileTpye)
                {
                    case BidFileType.控制价:
                    case BidFileType.控制价单位工程:
                        AppHelper.CheckConfigPath = Path.Combine(AppHelper.AppDir, InputInterfaceConfig.InputInterfaces[0].InputConfiginformation.KzjCheckConfigPath);
                        AppHelper.ReportPath = Path.Combine(AppHelper.AppDir, InputInterfaceConfig.InputInterfaces[0].InputConfiginformation.KzjReportPath);

                        break;
                    default:
                        AppHelper.CheckConfigPath = Path.Combine(AppHelper.AppDir, InputInterfaceConfig.InputInterfaces[0].InputConfiginformation.ZbCheckConfigPath);
                        AppHelper.ReportPath = Path.Combine(AppHelper.AppDir, InputInterfaceConfig.InputInterfaces[0].InputConfiginformation.ZbReportPath);
                        break;
                }

            }
        }

        private bool SaveCfg()
        {
            // 控制价单位工程 packages save only the template. Other types save the review config first,
            // then make the template list it as an attachment, then save the template so that
            // entry is written with it. Each step returns true, so && never stops the chain, and
            // failures surface only as exceptions.
            if (_bidFileTpye == BidFileType.控制价单位工程)
            {
                return SaveCfgXml();
            }
            else
            {
                return
          SaveReviewCfgXml() &&
          UpdateAttach() &&
          SaveCfgXml()
          ;
            }
            
        }

        public Configuration Configuration
        {
            get
            {
                if (_cfg == null)
                {
                    InitCfg();
                }
                return _cfg;
            }
            set { }
        }

        public DenominatedConfig InputInterfaceConfig
        {
            get
            {
                if (_inputInterface == null)
                {
                    InitInputInterfaceConfig();
                }
                return _inputInterface;
            }
            set { _inputInterface = value; }
        }

        public ServiceContract.drarolia.tb.BusConf BusConfConfig
        {
            get
            {
                if (_busConfConfig == null)
                {
                    InitBusConfConfig();
                }

                return _busConfConfig;
            }
            set { _busConfConfig = value; }
        }

        private void InitBusConfConfig()
        {
            var path = Path.Combine(TemporaryPath, PmsConsts.BusConfPath);

            if (File.Exists(path))
            {
                _busConfConfig = XmlSerializerHelper.XmlDeserializeFromFile<ServiceContract.drarolia.tb.BusConf>(path, System.Text.Encoding.UTF8, true);

            }
            else
            {
                _busConfConfig= new ServiceContract.drarolia.tb.BusConf();

            }

        }
        private void InitReviewCfg()
        {
            var path = Path.Combine(TemporaryPath, PmsConsts.ReviewConfigurationXml);

            if (File.Exists(path))
            {
                _reviewCfg = XmlSerializerHelper.XmlDeserializeFromFile<ZbReviewConfiguration>(path, System.Text.Encoding.UTF8, false);
            }
            else
            {
                _reviewCfg = new ZbReviewConfiguration();

            }

        }
        public ZbReviewConfiguration ReviewConig
        {
            get
            {
                // For 控制价单位工程 nothing is loaded and null is returned, which is why review saving
                // is skipped for that type. Once loaded, the value is cached, so changing
                // BidFileType afterwards does not unload it.
                if (_reviewCfg == null)
                {
                    if (_bidFileTpye != BidFileType.控制价单位工程)
                    {
                        InitReviewCfg();
                    }
                }
                return _reviewCfg;
            }
            set { }
        }
        public string QDProjectName { get; set; }

        public string TemporaryPath { get; set; }

        public string BuildPath { get; set; }

        public string FileName { get; set; }

        public string ProjectName
        {
            get { return Path.GetFileNameWithoutExtension(FileName); }
        }

        public bool Load()
        {
            // Rereads the template from TemporaryPath, replacing the cached Configuration and
            // dropping unsaved edits. It returns true even when the file is missing and _cfg ends
            // up null.
            InitCfg();
            return true;
        }

        private bool SaveReviewCfgXml()
        {
            #region 保存评审配置

            // Writes the same review configuration under the same file name twice: a working copy
            // in TemporaryPath and a published copy in BuildPath.
            var path = Path.Combine(TemporaryPath, PmsConsts.ReviewConfigurationXml);
            if (ReviewConig != null)
            {
                XmlSerializerHelper.XmlSerializeToFile(ReviewConig, path, System.Text.Encoding.UTF8);
                Log.Info("SaveReviewCfgXml finish..");
            }

            #endregion

            #region 保存发布评审配置

            var path1 = Path.Combine(BuildPath, PmsConsts.ReviewConfigurationXml);
            if (ReviewConig != null)
            {
                XmlSerializerHelper.XmlSerializeToFile(ReviewConig, path1, System.Text.Encoding.UTF8);
                Log.Info("SaveReviewCfgXml finish..");
            }

            #endregion

            return true;
        }
        private bool SaveCfgXml()
        {
            #region 保存配置

            var path = Path.Combine(TemporaryPath, PmsConsts.ZbTemplateFile);
            // Reading Configuration can trigger a lazy load, so a template that was never read is
            // still written back.
            if (Configuration != null)
            {
                XmlSerializerHelper.XmlSerializeToFile(Configuration, path, System.Text.Encoding.UTF8);
                Log.Info("SaveCfgXml finish..");
            }

            #endregion

            #region 保存发布配置

            var path1 = Path.Combine(BuildPath, PmsConsts.ZbTemplateFile);
            // For 控制价单位工程, the build copy comes from a fresh read of the file just written.
            // Removing the TokenModuleBzsm node from the TokenModuleXmxx module under the
            // FileZbToken directory therefore changes only the published file and leaves the
            // in-memory Configuration and working copy intact. The null-conditional chain skips
            // removal when a directory or module is missing, and removing a null node simply
            // returns false.
            if (BidFileType == BidFileType.控制价单位工程 && File.Exists(path))
            {
                var configuration =
                   XmlSerializerHelper.XmlDeserializeFromFile<Configuration>(path, System.Text.Encoding.UTF8, true);
                if (configuration != null)
                {
                    var find = configuration
                    .FileDirectorys?.DirectoryList?.Find(a => a.Token.Equals(PmsConsts.FileZbToken))?
                    .NodesList[0]?.NodeList?.Find(a => a.Token.Equals(PmsConsts.TokenModuleXmxx))?.NodesList[0]?.NodeList?
                    .Find(a => a.Token.Equals(PmsConsts.TokenModuleBzsm));

                    configuration
                    .FileDirectorys?.DirectoryList?.Find(a => a.Token.Equals(PmsConsts.FileZbToken))?
                    .NodesList[0]?.NodeList?.Find(a => a.Token.Equals(PmsConsts.TokenModuleXmxx))?.NodesList[0]?.NodeList?
                    .Remove(find);
                }
                XmlSerializerHelper.XmlSerializeToFile(configuration, path1, System.Text.Encoding.UTF8);
                Log.Info("SaveKZJXml finish..");
                return true;
            }
            else
            {
                // Every other type publishes the in-memory configuration unchanged.
                if (Configuration != null)
                {
                    XmlSerializerHelper.XmlSerializeToFile(Configuration, path1, System.Text.Encoding.UTF8);
                    Log.Info("SaveBuildCfgXml finish..");
                }
            }

            #endregion

            return true;
        }

        private bool UpdateAttach()
        {
            if (Configuration == null)
            {
                return true;
            }
            
            // Matches the token case-insensitively and updates only the first match. Either way,
            // the TokenAttachmentTemplateGrademethod attachment ends up naming the review
            // configuration file that SaveReviewCfgXml wrote.
            var find = Configuration.Attachments.AttachmentList.FirstOrDefault(p =>
                p.Token.Equals(PmsConsts.TokenAttachmentTemplateGrademethod, StringComparison.OrdinalIgnoreCase));

            if (find == null)
            {
                Configuration.Attachments.AttachmentList.Add(new Attachment()
                {
                    Token = PmsConsts.TokenAttachmentTemplateGrademethod,
                    Value = PmsConsts.ReviewConfigurationXml
                });
            }
            else
            {
                find.Value = PmsConsts.ReviewConfigurationXml;
            }

            return true;
        }

        public bool Save()
        {
            return SaveCfg();
        }

        public BidFileType BidFileType
        {
            get { return _bidFileTpye; }
            set
            {
                // The type is stored before InputInterfaceConfig is read, so if that read triggers
                // the first load, the load's own path switch already sees the new type; the switch
                // below then sets the same AppHelper paths again. With no input-interface config
                // available, the shared paths keep their previous values.
                _bidFileTpye = value;
                if (InputInterfaceConfig != null)
                {
                    switch (_bidFileTpye)
                    {
                        case BidFileType.控制价:
                        case BidFileType.控制价单位工程:
                            AppHelper.CheckConfigPath = Path.Combine(AppHelper.AppDir, InputInterfaceConfig.InputInterfaces[0].InputConfiginformation.KzjCheckConfigPath);
                            AppHelper.ReportPath = Path.Combine(AppHelper.AppDir, InputInterfaceConfig.InputInterfaces[0].InputConfiginformation.KzjReportPath);

                            break;
                        default:
                            AppHelper.CheckConfigPath = Path.Combine(AppHelper.AppDir, InputInterfaceConfig.InputInterfaces[0].InputConfiginformation.ZbCheckConfigPath);
                            AppHelper.ReportPath = Path.Combine(AppHelper.AppDir, InputInterfaceConfig.InputInterfaces[0].InputConfiginformation.ZbReportPath);
                            break;
                    }
                }


            }
        }

        public ServiceContract.drarolia.zb.EditMode EditMode { get; set; }
        public int MajVer { get; set; }
        public int MinVer { get; set; }

        public ServiceContract.drarolia.InputSSWC.Data.RateIncludedConfig RateIncludedConfig
        {
            get
            {
                if (_rateConfig == null)
                {
                    InitRate();
                }
                return _rateConfig;
            }
            set { }
        }

        public ServiceContract.drarolia.InputSSWC.QdConfig QdConfig
        {
            get
            {
                if (_qdConfig == null)
                {
                    InitQdConfig();
                }
                return _qdConfig;
            }
            set { _qdConfig = value; }
        }
    }
}
