/*
 * Builds and maintains a bid-side working configuration from a tender data context. It keeps two
 * GUID-named scratch folders under the root path: the temporary folder holds the editable template
 * XML and its companion files, and the build folder holds the copy used when generating output.
 * The opening constructor derives the configuration in a fixed order: it copies extra settings and
 * files from the tender side, builds attachments, directories and file-info summaries, relabels
 * display names, adds the fixed appendix PDF and then writes the template XML. Later reads go
 * through lazily initialised getters. Saving writes both the working and the build configuration
 * back to their folders.
 */
namespace IxraDor
{
    using log4net;
    using PMSExtensions;
    using PMSFramework.Utils;
    using PMSPDFHelperByITextSharp;
    using PMZip;
    using ServiceContract.drarolia;
    using ServiceContract.drarolia.Consts;
    using ServiceContract.drarolia.InputSSWC;
    using ServiceContract.drarolia.Public;
    using ServiceContract.drarolia.tb;
    using ServiceContract.drarolia.zb;
    using ServiceContract.drarolia.zb.Review;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Xml.Linq;
    using WPF.PMSUI.views;
    using Add = ServiceContract.drarolia.Add;

    /// <summary>
    /// 投标数据模板
    /// </summary>
    internal class TbDataContext : ITbDataContext
    {
        #region 成员变量

        /// <summary>
        /// Class-wide logger named after the declaring type; it records template saves and failures
        /// to watermark the fixed appendix PDF.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Working configuration. The opening constructor assigns it, and the Configuration getter
        /// otherwise loads it on first access from the template XML in the temporary folder.
        /// </summary>
        private Configuration _cfg;

        /// <summary>
        /// Input-interface settings loaded on demand by InitInputInterfaceConfig. It stays null
        /// while the interface config file is absent, so the getter tries again on each access.
        /// </summary>
        private DenominatedConfig _inputInterface;
        /// <summary>
        /// Configuration used for output generation. CopyConfiguration fills it from a
        /// saved-and-reloaded working configuration with an empty attachment list, and the
        /// BulidConfiguration setter replaces it.
        /// </summary>
        private Configuration _bulidConfiguration;
        private BidFileType _bidFileType;
        #endregion

        /// <summary>
        /// 工作目录
        /// </summary>
        private string RootPath { get; set; }

        #region 私有方法

        /// <summary>
        /// Serializes the working configuration as UTF-8 XML to the template file in the temporary
        /// folder. The opening constructor calls it last, so the file holds the fully derived
        /// state.
        /// </summary>
        private void InitCfg()
        {
            string fName = Path.Combine(TemporaryPath, PmsConsts.TbTemplateFile);
            XmlSerializerHelper.XmlSerializeToFile(_cfg, fName, Encoding.UTF8);
        }

        /// <summary>
        /// Replaces the working configuration with the one deserialized from the template file in
        /// the temporary folder. The Configuration getter calls it when nothing has been assigned
        /// yet.
        /// </summary>
        private void InitReadCfg()
        {
            string fName = Path.Combine(TemporaryPath, PmsConsts.TbTemplateFile);
            if (_cfg == null)
                _cfg = new Configuration();
            _cfg = XmlSerializerHelper.XmlDeserializeFromFile<Configuration>(fName, Encoding.UTF8, true);
        }

        /// <summary>
        /// Returns true when path resolves to a location under baseFolder, comparing full paths
        /// without regard to case. Copies from the tender folder use it so that relative values
        /// such as "..\x.pdf" cannot reach outside either folder.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // Adding exactly one separator after trimming stops a sibling from matching a shared
            // prefix: with base C:\t\abc the root becomes "C:\t\abc\", so C:\t\abcdef\f.pdf fails
            // the check while C:\t\abc\f.pdf passes.
            var root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        /// <summary>
        /// 新建
        /// </summary>
        /// <param name="rootpath"></param>
        /// <param name="filename"></param>
        public TbDataContext(string rootpath, string filename)
        {
            this.RootPath = rootpath;
            SaveProjectName = FileName = filename;

            // Each instance gets its own fresh GUID-named temporary and build folder under the
            // root, so two contexts on the same root never share files; CreateDirectory also
            // creates a missing root.
            this.TemporaryPath = Path.Combine(this.RootPath, Guid.NewGuid().ToString());
            if (!Directory.Exists(this.TemporaryPath))
            {
                Directory.CreateDirectory(this.TemporaryPath);
            }

            ///创建生成文件临时文件夹
            this.BuildPath = Path.Combine(this.RootPath, Guid.NewGuid().ToString());
            if (!Directory.Exists(this.BuildPath))
            {
                Directory.CreateDirectory(this.BuildPath);
            }
        }

        /// <summary>
        /// 打开
        /// </summary>
        /// <param name="zbDataContext"></param>
        /// <param name="rootpath"></param>
        /// <param name="filename"></param>
        public TbDataContext(IZbDataContext zbDataContext, string rootpath, string filename)
        {
            this.RootPath = rootpath;
            SaveProjectName = FileName = filename;
            this.TemporaryPath = Path.Combine(this.RootPath, Guid.NewGuid().ToString());
            this.BuildPath = Path.Combine(this.RootPath, Guid.NewGuid().ToString());
            if (!Directory.Exists(this.BuildPath))
            {
                Directory.CreateDirectory(this.BuildPath);
            }
            if (!Directory.Exists(this.TemporaryPath))
            {
                Directory.CreateDirectory(this.TemporaryPath);
            }

            // The steps below depend on each other's order. AddAdds adds the settings entries that
            // CreateDirectorys and CopyTbhfl look up, CopyFile puts the files in place before
            // CreateDirectorys checks for the bid-letter folder, and the version is set before
            // CreatFileInfo records it.
            this._cfg = zbDataContext.Configuration;
            // Reads the tender Config.ini and the review XML and adds their entries to the Adds
            // list; it returns early, adding nothing, when the ini file is absent.
            AddAdds(zbDataContext);
            // Copies the tender's supporting files and folders into this context's temporary and
            // build folders.
            CopyFile(zbDataContext);
            // Joins the tender version and add-version with a dot; for example Version "2.1" and
            // AddVersion "3" give "2.1.3".
            this._cfg.Version = zbDataContext.Configuration.Version + "." + zbDataContext.Configuration.AddVersion;
            // Replaces the attachment list with a new one built from the tender attachments that
            // qualify, copying each file along the way.
            this._cfg.Attachments.AttachmentList = CreateAttachment(zbDataContext);
            // Directory tree derived from the tender review flow key. CopyTbhfl reads its business
            // directory right after this step.
            this._cfg.FileDirectorys = CreateDirectorys(zbDataContext);
            // Must follow the version assignment above because it stores _cfg.Version in the new
            // summary.
            CreatFileInfo();
            ModifyDisplayName(zbDataContext);
            // Runs after the directories and attachments exist, because it looks up a business
            // node and appends to the attachment list.
            CopyTbhfl(zbDataContext);
            // Persists the finished configuration so later InitReadCfg calls and saves start from
            // it.
            InitCfg();
        }

        /// <summary>
        /// 复制固定格式文件
        /// </summary>
        /// <param name="zbDataContext"></param>
        public void CopyTbhfl(IZbDataContext zbDataContext)
        {
            var tbhfl = _cfg.Adds.AddList.FirstOrDefault(a => a.Token.Equals("TbhflFixedPDF"));
            if (tbhfl != null && tbhfl.Value.Equals("1"))
            {
                var filePath = Path.Combine(AppHelper.AppDir, "Config\\TbhTemplates\\投标函附录固定模板\\投标函附录固定模板.pdf");
                var bus = _cfg.FileDirectorys.DirectoryList.FirstOrDefault(a => a.Token.Equals(PmsConsts.BusToken));
                // Only the first node group of the business directory is searched. The generated
                // business nodes use other texts, so a match usually comes from tender directory
                // nodes that CreateDirectorys copied in.
                var nodeList = bus?.NodesList[0].NodeList.FirstOrDefault(a => a.Text.Equals("投标函附录"));
                if (nodeList != null)
                {
                    string npath = Path.Combine(TemporaryPath, $"{nodeList.Hint}.pdf");
                    // File.Copy is called without overwrite, so an existing file with the same
                    // hint name raises an IOException instead of being replaced.
                    File.Copy(filePath, npath);

                    #region 添加水印码,因为该版本的投标函带水印码

                    ///获取招标增减配置项

                    var binFile = Path.Combine(zbDataContext.TemporaryPath, "Config.ini");
                    // The watermark switch is read from the tender's Config.ini, not from the Adds
                    // list, so it applies only while the tender folder still has that file.
                    if (File.Exists(binFile))
                    {
                        Ini ini = new Ini(binFile);
                        try
                        {

                            // Only an exact value of "1" under section HtmlTbhSetWaterMark, key
                            // WaterMark, stamps the PDF; an empty or other value leaves it
                            // unmarked.
                            var htmltbhWatermark = ini.ReadValue("HtmlTbhSetWaterMark", "WaterMark");
                            if (!string.IsNullOrEmpty(htmltbhWatermark) && htmltbhWatermark.Equals("1"))
                            {
                                PDFHelper.SetHtmlTbhPDFWatermark(npath, "本页由投标工具模板生成");
                            }
                        }
                        catch (Exception e)
                        {
                            // A watermark failure is logged and swallowed, leaving the unmarked
                            // copy in place and still registering the attachment below.
                            Log.Error($"添加水印码失败：{e}");
                        }
                    }

                    #endregion
                }
                // Token and file name both come from the node hint, so a hint of "X" registers
                // token "X" with value "X.pdf", matching the file copied above.
                if (nodeList != null)
                    _cfg.Attachments.AttachmentList.Add(new Attachment
                    {
                        Token = nodeList.Hint,
                        Value = nodeList.Hint + ".pdf",
                        DisplayName = PmsConsts.TbAttachmentDisplayName
                    });
            }
        }

        /// <summary>
        /// 生成文件信息
        /// </summary>
        public void CreatFileInfo()
        {
            var summaryTitle = new SummaryTitle
            {
                Token = PmsConsts.NodeTokenFileInfo,
                Text = "文件信息",
                DisplayName = PmsConsts.TbSummaryTitleDisplayName,
            };
            // The two items go into the first item group, which is created here, so index 0 always
            // exists when they are added.
            summaryTitle.SummaryItemList.Add(new SummaryItems());
            summaryTitle.SummaryItemList[0].SummaryItemList.Add(new SummaryItem
            {
                Token = "zb_version",
                Text = "招标版本",
                Value = _cfg.Version,
                IsReadOnly = "1",
                Kind = "string",
                Required = "0",
                Visible = "1",
                DisplayName = PmsConsts.TbSummaryItemDisplayName,
            });
            summaryTitle.SummaryItemList[0].SummaryItemList.Add(new SummaryItem
            {
                Token = "zb_guid",
                Text = "招标GUID",
                Value = _cfg.PrjGuid,
                IsReadOnly = "1",
                Kind = "string",
                Required = "0",
                Visible = "1",
                DisplayName = PmsConsts.TbSummaryItemDisplayName,
            });
            // Appended after any summaries already in the list, so earlier titles keep their
            // order.
            _cfg.Summarys.SummaryTitleList.Add(summaryTitle);
        }

        /// <summary>
        /// 修改模块配置信息
        /// </summary>
        /// <param name="zbDataContext"></param>
        private void ModifyDisplayName(IZbDataContext zbDataContext)
        {
            if (zbDataContext.Configuration.Summarys.SummaryTitleList.Count > 0)
            {
                foreach (var v in zbDataContext.Configuration.Summarys.SummaryTitleList)
                {
                    v.DisplayName = PmsConsts.TbSummaryTitleDisplayName;
                    foreach (var v1 in v.SummaryItemList)
                    {
                        foreach (var v2 in v1.SummaryItemList)
                        {
                            v2.DisplayName = PmsConsts.TbSummaryItemDisplayName;
                        }
                    }
                }
            }

            if (zbDataContext.Configuration.SingTenders.SingTenderList.Count > 0)
            {
                foreach (var v in zbDataContext.Configuration.SingTenders.SingTenderList)
                {
                    v.DisplayName = PmsConsts.TbSingTenderDisplayName;
                }
            }

            if (zbDataContext.Configuration.Adds.AddList.Count > 0)
            {
                foreach (var v in zbDataContext.Configuration.Adds.AddList)
                {
                    v.DisplayName = PmsConsts.TbAddsDisplayName;
                }
            }

            if (zbDataContext.Configuration.Attachments.AttachmentList.Count > 0)
            {
                foreach (var v in zbDataContext.Configuration.Attachments.AttachmentList)
                {
                    v.DisplayName = PmsConsts.TbAttachmentDisplayName;
                }
            }
        }

        /// <summary>
        /// 复制文件
        /// </summary>
        /// <param name="zbDataContext"></param>
        private void CopyFile(IZbDataContext zbDataContext)
        {
            var dir = Path.Combine(zbDataContext.TemporaryPath, PmsConsts.DirectoryTbh);
            if (Directory.Exists(dir))
            {
                // The bid-letter folder is copied first because CreateDirectorys adds its business
                // node only when this folder exists in the temporary folder.
                AppHelper.CopyFolder(dir, Path.Combine(TemporaryPath, PmsConsts.DirectoryTbh));
            }
            var path = Path.Combine(zbDataContext.TemporaryPath, PmsConsts.InputInterfaceConfPath);
            if (File.Exists(path))
            {
                // The input-interface config goes to both folders: the build copy feeds output
                // generation, and the temporary copy is what InitInputInterfaceConfig later reads.
                File.Copy(path, Path.Combine(BuildPath, PmsConsts.InputInterfaceConfPath));
                File.Copy(path, Path.Combine(TemporaryPath, PmsConsts.InputInterfaceConfPath));
            }

            var path1 = Path.Combine(zbDataContext.TemporaryPath, PmsConsts.ReviewConfigurationXml);
            if (File.Exists(path1))
            {
                File.Copy(path1, Path.Combine(TemporaryPath, PmsConsts.ReviewConfigurationXml), true);
            }

            var sing = Path.Combine(zbDataContext.TemporaryPath, PmsConsts.SingXml);
            if (File.Exists(sing))
            {
                File.Copy(sing, Path.Combine(TemporaryPath, PmsConsts.SingXml), true);
            }

            // The global sign-XML path is set to the temporary folder even when the application
            // template below is missing and no file is copied there.
            AppHelper.PdfSignXmlPath = Path.Combine(TemporaryPath, PmsConsts.PdfSignXml);
            var signpath = AppHelper.AppDir + "Config\\GetSignXml\\PdfSignXml.xml";
            if (File.Exists(signpath))
            {
                File.Copy(signpath, Path.Combine(TemporaryPath, PmsConsts.PdfSignXml), true);
            }

            // The constant is appended directly instead of combined, so any separator has to come
            // from the constant itself; AddAdds builds the same path the same way.
            var configIniPath = zbDataContext.TemporaryPath + PmsConsts.ConfigIniFile;
            if (File.Exists(configIniPath))
            {
                File.Copy(configIniPath, TemporaryPath + PmsConsts.ConfigIniFile, true);
            }

            // 文件版本，兼容招标文件中version.ini存在的情况
            var fileVersionPath = Path.Combine(zbDataContext.TemporaryPath, PmsConsts.FileVersion);
            if (File.Exists(fileVersionPath))
            {
                File.Copy(fileVersionPath, Path.Combine(TemporaryPath, PmsConsts.FileVersion ?? ""), true);
            }

            fileVersionPath = Path.Combine(AppHelper.AppDir, PmsConsts.FileVersion);
            if (File.Exists(fileVersionPath))
            {
                // The application's own version file is saved with a "tb" prefix, so it can sit
                // next to the tender's copy made just above without replacing it.
                File.Copy(fileVersionPath, Path.Combine(TemporaryPath, "tb" + PmsConsts.FileVersion), true);
            }

            // 清单配置文件
            var configXmlPath = Path.Combine(zbDataContext.TemporaryPath, AppHelper.QdConfig);
            if (File.Exists(configXmlPath))
            {
                File.Copy(configXmlPath, Path.Combine(TemporaryPath, AppHelper.QdConfig), true);
                // Each clearing-list item names a database file and an extract file relative to
                // the tender folder. Both are copied flat into the temporary folder under their
                // bare file names, so "sub\a.db" arrives as "a.db".
                var dic = TwoJjQdConfigHelper.LoadQdConfig(configXmlPath);
                foreach (var item in dic.QdItems)
                {
                    //项目文件
                    var fileVersion = Path.Combine(zbDataContext.TemporaryPath, item.DbPath);
                    // Copied only when the file exists and lies inside the tender folder.
                    if (File.Exists(fileVersion) && IsInsideFolder(zbDataContext.TemporaryPath, fileVersion))
                    {
                        var fileName = Path.GetFileName(item.DbPath);
                        File.Copy(fileVersion, Path.Combine(TemporaryPath, fileName));
                    }
                    //提取值
                    var fileVersion1 = Path.Combine(zbDataContext.TemporaryPath, item.QdPath);
                    if (File.Exists(fileVersion1) && IsInsideFolder(zbDataContext.TemporaryPath, fileVersion1))
                    {
                        var fileName = Path.GetFileName(item.QdPath);
                        File.Copy(fileVersion1, Path.Combine(TemporaryPath, fileName));
                    }
                }
            }

            // 费点配置文件
            var pointPath = Path.Combine(zbDataContext.TemporaryPath, PmsConsts.RateConfig);
            if (File.Exists(pointPath))
            {
                File.Copy(pointPath, Path.Combine(TemporaryPath, PmsConsts.RateConfig), true);
            }

            // shwofee路径
            var shwofeePath = Path.Combine(zbDataContext.TemporaryPath, PmsConsts.ShowFeexmlPath);
            if (File.Exists(shwofeePath))
            {
                File.Copy(shwofeePath, Path.Combine(TemporaryPath, PmsConsts.ShowFeexmlPath), true);
            }

            ///清单支持
            ///投标截取招标的清单文件夹

            #region 

            var qDPmPath = Path.Combine(zbDataContext.TemporaryPath, AppHelper.ZbQdDir);
            if (Directory.Exists(qDPmPath))
            {
                AppHelper.CopyFolder(qDPmPath, Path.Combine(TemporaryPath, AppHelper.ZbQdDir));
            }

            ///数据库文件
            var dbrenyaun = zbDataContext.Configuration.Attachments.AttachmentList.Find(a => a.Token.Equals(PmsConsts.ZBboqQDpm));
            if (dbrenyaun != null)
            {
                var newPath = Path.Combine(zbDataContext.TemporaryPath, dbrenyaun.Value);
                if (File.Exists(newPath) && IsInsideFolder(zbDataContext.TemporaryPath, newPath))
                {
                    // The tender's clearing-list database attachment is copied under the fixed
                    // database name, not its own name, so later code finds it at a known path.
                    File.Copy(newPath, Path.Combine(TemporaryPath, AppHelper.DbName), true);
                }
            }

            #endregion

            var sz = zbDataContext.Configuration.Attachments.AttachmentList.Find(a => a.Token.Equals(PmsConsts.TokenSszb));
            if (sz != null)
            {
                var szPath = Path.Combine(zbDataContext.TemporaryPath, sz.Value);
                var szTarget = Path.Combine(TemporaryPath, sz.Value);
                // Here the target path is also checked, because sz.Value is used on both sides and
                // a value with ".." could otherwise point outside the bid folder.
                if (File.Exists(szPath) && IsInsideFolder(zbDataContext.TemporaryPath, szPath) && IsInsideFolder(TemporaryPath, szTarget))
                {
                    File.Copy(szPath, szTarget, true);
                }
            }
        }

        /// <summary>
        /// 创建目录
        /// </summary>
        /// <param name="zbDataContext">投标数据接口</param>
        private FileDirectorys CreateDirectorys(IZbDataContext zbDataContext)
        {
            var fileDirectorys = new FileDirectorys();
            //是否有合肥市政费用明细
            bool hashfsz = false;
            // Marks the special pricing layout when any tender input interface has the TbDbToken
            // "LinanWaterConservancyTb"; it only changes the first business node's token below.
            if (zbDataContext.InputInterfaceConfig.InputInterfaces != null)
            {
                foreach (var v in zbDataContext.InputInterfaceConfig.InputInterfaces)
                {
                    if (v.TbDbToken.Equals("LinanWaterConservancyTb"))
                    {
                        hashfsz = true;
                    }
                }
            }
            //评审办法            
            int key = zbDataContext.ReviewConig.ReviewFlow.Key;
            // The key is taken apart from the highest bit down, so directories are added in that
            // order. Key 13 (8+4+1) gives qualification, preliminary and then business
            // directories. Key 0 or below adds none, and a value of 32 or more passes through the
            // 16 branch more than once.
            while (key > 0)
            {
                if (key >= 16)
                {
                    //开启其他
                    var zgysFileDirectorys = new FileDirectory
                    {
                        Token = PmsConsts.QtToken,
                        Text = PmsConsts.DirectoryTextQt,
                        DisplayName = PmsConsts.TbDirectoryDisplayName,
                    };
                    var zgzgysNodes = new Nodes();
                    zgzgysNodes.NodeList.Add(new Node
                    {
                        Token = PmsConsts.TokenModulePdf,
                        Text = PmsConsts.DirectoryTextQt,
                        Offset = 1,
                        Hint = PmsConsts.QtToken,
                        Ref = PmsConsts.QtToken,
                        DisplayName = PmsConsts.TbNodeDisplayName,
                    });
                    zgysFileDirectorys.NodesList.Add(zgzgysNodes);
                    fileDirectorys.DirectoryList.Add(zgysFileDirectorys);
                    key -= 16;
                }
                else if (key >= 8)
                {
                    //开启资格预审
                    var zgysFileDirectorys = new FileDirectory
                    {
                        Token = PmsConsts.ZgToken,
                        Text = PmsConsts.DirectoryTextzg,
                        DisplayName = PmsConsts.TbDirectoryDisplayName,
                    };
                    var zgzgysNodes = new Nodes();
                    zgzgysNodes.NodeList.Add(new Node
                    {
                        Token = PmsConsts.TokenModulePdf,
                        Text = PmsConsts.DirectoryTextzg,
                        Offset = 1,
                        Hint = PmsConsts.ZgToken,
                        Ref = PmsConsts.ZgToken,
                        DisplayName = PmsConsts.TbNodeDisplayName,
                    });
                    zgysFileDirectorys.NodesList.Add(zgzgysNodes);
                    fileDirectorys.DirectoryList.Add(zgysFileDirectorys);
                    key -= 8;
                }
                else if (key >= 4)
                {
                    //开启初步评审
                    var cbpsFileDirectorys = new FileDirectory
                    {
                        Token = PmsConsts.CreToken,
                        Text = PmsConsts.DirectoryTextcre,
                        DisplayName = PmsConsts.TbDirectoryDisplayName,
                    };
                    var cbpsNodes = new Nodes();
                    cbpsNodes.NodeList.Add(new Node
                    {
                        Token = PmsConsts.TokenModulePdf,
                        Text = PmsConsts.DirectoryTextcre,
                        Offset = 1,
                        Hint = PmsConsts.CreToken,
                        Ref = PmsConsts.CreToken,
                        DisplayName = PmsConsts.TbNodeDisplayName,
                    });
                    cbpsFileDirectorys.NodesList.Add(cbpsNodes);
                    fileDirectorys.DirectoryList.Add(cbpsFileDirectorys);
                    key -= 4;
                }
                else if (key >= 2)
                {
                    //开启技术评审
                    var jspsFileDirectorys = new FileDirectory
                    {
                        Token = PmsConsts.TecToken,
                        Text = PmsConsts.DirectoryTexttec,
                        DisplayName = PmsConsts.TbDirectoryDisplayName,
                    };
                    var jspsNodes = new Nodes();
                    //判断技术评审中那种被选中
                    foreach (var reviewRoot in zbDataContext.ReviewConig.Reviews.ReviewList)
                    {
                        // Only reviews that point at the technical token count. Each selected
                        // review content becomes one assessment-item node, in list order.
                        if (reviewRoot.Pointref.Equals(PmsConsts.TecToken))
                        {
                            foreach (var reviewRootRcList in reviewRoot.ReviewContents.RcList)
                            {
                                if (!reviewRootRcList.Selected)
                                {
                                    continue;
                                }

                                jspsNodes.NodeList.Add(new Node
                                {
                                    Token = PmsConsts.TokenModuleAssessmentItem,
                                    Text = reviewRootRcList.Text,
                                    Offset = 0,
                                    Hint = PmsConsts.TecToken,
                                    Ref = PmsConsts.TecToken,
                                    DisplayName = PmsConsts.TbNodeDisplayName,
                                });
                            }
                        }
                    }

                    // When no technical content is selected, a single PDF node stands in so the
                    // technical directory always has at least one node.
                    if (jspsNodes.NodeList.Count == 0)
                    {
                        jspsNodes.NodeList.Add(new Node
                        {
                            Token = PmsConsts.TokenModulePdf,
                            Text = PmsConsts.DirectoryTexttec,
                            Offset = 1,
                            Hint = PmsConsts.TecToken,
                            Ref = PmsConsts.TecToken,
                            DisplayName = PmsConsts.TbNodeDisplayName,
                        });
                    }

                    jspsFileDirectorys.NodesList.Add(jspsNodes);
                    fileDirectorys.DirectoryList.Add(jspsFileDirectorys);
                    key -= 2;
                }
                else if (key == 1)
                {
                    //开启商务评审
                    var swpsFileDirectorys = new FileDirectory
                    {
                        Token = PmsConsts.BusToken,
                        Text = PmsConsts.DirectoryTextbus,
                        DisplayName = PmsConsts.TbDirectoryDisplayName,
                    };

                    var swpsNodes = new Nodes();
                    swpsNodes.NodeList.Add(new Node
                    {
                        Token = PmsConsts.TokenModulePdf,
                        Text = PmsConsts.DirectoryTextbus,
                        Offset = 1,
                        Hint = PmsConsts.DirectoryTextbus,
                        Ref = PmsConsts.DirectoryTextbus,
                        DisplayName = PmsConsts.TbNodeDisplayName,
                    });
                    // The bid-letter node appears only when CopyFile copied the tender's
                    // bid-letter folder into the temporary folder.
                    if (Directory.Exists(Path.Combine(TemporaryPath, PmsConsts.DirectoryTbh)))
                    {
                        swpsNodes.NodeList.Add(new Node
                        {
                            Token = PmsConsts.TokenModuleTbh,
                            Text = PmsConsts.TokenModuleTbh,
                            Offset = 1,
                            Hint = PmsConsts.TokenModuleTbh,
                            Ref = PmsConsts.TokenModuleTbh,
                            DisplayName = PmsConsts.TbNodeDisplayName,
                        });
                    }

                    // Reads the HasqdToken add that AddAdds put in; when it is "1", a price-note
                    // node and a clearing-list import node are appended after the PDF and
                    // bid-letter nodes.
                    if (_cfg.Adds.AddList.Find(a => a.Token.Equals(PmsConsts.HasqdToken)).Value.Equals("1"))
                    {
                        //合肥市政，投标报价说明要放第一个
                        if (hashfsz)
                        {
                            // With the special layout the price note uses the multi-pricing module
                            // token, while its hint and ref stay the same as the plain case in the
                            // else branch.
                            swpsNodes.NodeList.Add(new Node
                            {
                                Token = PmsConsts.TokenModuleMoreJj,
                                Text = "投标报价说明",
                                Offset = 1,
                                Hint = PmsConsts.TokenModuleBzsm,
                                Ref = PmsConsts.TokenModuleBzsm,
                                DisplayName = PmsConsts.TbNodeDisplayName,
                            });
                            ///投标导入清单
                            swpsNodes.NodeList.Add(new Node
                            {
                                Token = PmsConsts.TokenModuleTbs,
                                Text = PmsConsts.ImportQd + "（软件版格式）",
                                Offset = 1,
                                Hint = PmsConsts.ImportQd,
                                Ref = PmsConsts.ImportQd,
                                DisplayName = PmsConsts.TbNodeDisplayName,
                            });
                        }
                        else
                        {
                            swpsNodes.NodeList.Add(new Node
                            {
                                Token = PmsConsts.TokenModuleBzsm,
                                Text = "投标报价说明",
                                Offset = 1,
                                Hint = PmsConsts.TokenModuleBzsm,
                                Ref = PmsConsts.TokenModuleBzsm,
                                DisplayName = PmsConsts.TbNodeDisplayName,
                            });
                            ///投标导入清单
                            swpsNodes.NodeList.Add(new Node
                            {
                                Token = PmsConsts.TokenModuleTbs,
                                Text = PmsConsts.ImportQd + "（软件版格式）",
                                Offset = 1,
                                Hint = PmsConsts.ImportQd,
                                Ref = PmsConsts.ImportQd,
                                DisplayName = PmsConsts.TbNodeDisplayName,
                            });
                        }
                    }

                    swpsFileDirectorys.NodesList.Add(swpsNodes);
                    fileDirectorys.DirectoryList.Add(swpsFileDirectorys);
                    // Business is the lowest bit, so after this step the key is 0 and the loop
                    // ends.
                    key--;
                }
            }

            //自定义模块
            var projectName = "";
            var sectionCode = "";
            foreach (var sing1 in zbDataContext.Configuration.Summarys.SummaryTitleList)
            {
                if (sing1.Token.Equals("zb"))
                {
                    foreach (var tmp in sing1.SummaryItemList)
                    {
                        projectName = tmp.SummaryItemList.Find(a => a.Token.Equals("ZB_Prj_ProjectName")).Value;
                        sectionCode = tmp.SummaryItemList.Find(a => a.Token.Equals("ZB_Prj_SectionCode")).Value;
                    }
                }
            }

            var reviewCode = "";
            var reviewPath = Path.Combine(zbDataContext.TemporaryPath, "ReviewConfiguration.xml");
            if (File.Exists(reviewPath))
            {
                var herReviewConfig = XmlSerializerHelper.XmlDeserializeFromFile<ZbReviewConfiguration>(reviewPath, Encoding.UTF8, true);
                if (herReviewConfig != null)
                {
                    reviewCode = herReviewConfig.ReviewFlow.Tokenref;
                }
            }

            //修改目录显示名称
            if (zbDataContext.Configuration.TbDirectorys.DirectoryList.Count > 0)
            {
                // Tender directory entries are matched to generated ones by token. Entries whose
                // token was not generated are ignored, so the review key alone decides which
                // directories exist.
                foreach (var fileDirectory in zbDataContext.Configuration.TbDirectorys.DirectoryList)
                {
                    var fileDirs =
                        fileDirectorys.DirectoryList.Find(a => a.Token.Equals(fileDirectory.Token));
                    if (fileDirs != null)
                    {
                        fileDirs.Text = fileDirectory.Text;
                        // A non-empty first node group in the tender directory replaces the
                        // generated node list wholesale, for example dropping the generated
                        // business PDF and price nodes. The bid-letter PDF is generated first,
                        // once for each directory replaced this way.
                        if (fileDirectory.NodesList[0]?.NodeList.Count > 0)
                        {
                            //生成投标函pdf
                            ServiceContract.drarolia.DataDoTemp.DataDoTemp.ZbTbhflTokenToPdf(zbDataContext);
                            fileDirs.NodesList = fileDirectory.NodesList;
                        }
                    }
                }
            }

            return fileDirectorys;
        }

        /// <summary>
        /// 创建附件
        /// </summary>
        /// <param name="zbDataContext"></param>
        /// <returns></returns>
        private List<Attachment> CreateAttachment(IZbDataContext zbDataContext)
        {
            var zbFileList = new List<Attachment>();
            foreach (var v in zbDataContext.Configuration.Attachments.AttachmentList)
            {
                // The PDF test is a substring match on the value, so a name that merely contains
                // the extension text also counts.
                if (v.Value.Contains(PmsConsts.ExtPdf) || v.Value.Contains(PmsConsts.ExtPdf2) || v.Token.Equals(PmsConsts.AttachmentTokenZbFilePdf) || v.Token.Equals(PmsConsts.AttachmentTokenQdXml) || v.Token.Equals(PmsConsts.TokenSszb) || v.Token.Equals("投标函附录配置"))
                {
                    var attach = new Attachment
                    {
                        FileType = PmsConsts.FileZbToken,
                        Relation = "",
                        Token = v.Token,
                        Value = v.Value,
                        DisplayName = PmsConsts.TbAttachmentDisplayName,
                    };
                    if (v.Value.Contains(PmsConsts.ExtPdf) || v.Value.Contains(PmsConsts.ExtPdf2))
                    {
                        // PDF attachments get a 招标 prefix unless the token already contains it:
                        // "清单" becomes "招标清单", while "招标文件" stays as is.
                        attach.Token = v.Token.Contains("招标") ? v.Token : "招标" + v.Token;
                    }
                    zbFileList.Add(attach);
                    //复制文件文件
                    string path = Path.Combine(zbDataContext.TemporaryPath, v.Value);
                    string target = Path.Combine(TemporaryPath, v.Value);
                    if (File.Exists(path) && IsInsideFolder(zbDataContext.TemporaryPath, path) && IsInsideFolder(TemporaryPath, target))
                    {
                        File.Copy(path, target, true);
                    }
                }
            }

            return zbFileList;
        }

        /// <summary>
        /// 添加增加
        /// </summary>
        /// <param name="zbDataContext"></param>
        private void AddAdds(IZbDataContext zbDataContext)
        {
            var fileDir = zbDataContext.TemporaryPath + PmsConsts.ConfigIniFile;
            if (!File.Exists(fileDir))
            {
                return;
            }

            // Most values are read with the token as both section and key. The encryption, sign
            // and watermark flags use their own key names, and the merge order uses the build-file
            // key.
            Ini ini = new Ini(fileDir);
            var hasqd = ini.ReadValue(PmsConsts.HasqdToken, PmsConsts.HasqdToken);
            var haswd = ini.ReadValue(PmsConsts.HaswdToken, PmsConsts.HaswdToken);
            var hasLt = ini.ReadValue(PmsConsts.HasltToken, PmsConsts.HasltToken);
            var jm = ini.ReadValue(PmsConsts.JmToken, "Encrypt");
            var needqz = ini.ReadValue(PmsConsts.NeedqzToken, "Sign");
            var outwater = ini.ReadValue(PmsConsts.OutwaterToken, "WaterMark");
            var mergeOrder = ini.ReadValue(PmsConsts.BusMergeOrderToken, PmsConsts.BuildFileSection);
            // The encryption class defaults to PMCA and loses its single quotes, so "'ABC'"
            // becomes "ABC". A value of "''" becomes empty and then picks up PMCA as its default
            // in UpdateAddToken.
            jm = string.IsNullOrEmpty(jm) ? "PMCA" : jm.Replace("'", "");
            UpdateAddToken(PmsConsts.HasqdToken, hasqd, "1");
            UpdateAddToken(PmsConsts.HaswdToken, haswd, "1");
            // Unlike the two flags above, this one defaults to "0", and the watermark and
            // merge-order entries below default to an empty string.
            UpdateAddToken(PmsConsts.HasltToken, hasLt, "0");
            UpdateAddToken(PmsConsts.JmToken, jm, "PMCA");
            UpdateAddToken(PmsConsts.NeedqzToken, needqz, "0");
            UpdateAddToken(PmsConsts.OutwaterToken, outwater, "");
            UpdateAddToken(PmsConsts.BusMergeOrderToken, mergeOrder, "");
            //读取评审办法中的技术评审方法,判断是否是认可性初审
            var revireConfigPath = Path.Combine(zbDataContext.TemporaryPath, "ReviewConfiguration.xml");
            // A missing review file becomes an empty root element, so the query below finds
            // nothing and the default sealing type is used.
            var revireConfigXml = File.Exists(revireConfigPath) ? XElement.Load(revireConfigPath) : new XElement("configuration");
            // Keeps every add element whose key attribute matches the sealing token, ignoring
            // case, and takes its lowercase value attribute, falling back to a capitalised Value
            // attribute when the lowercase one is empty or absent.
            var tecreviewtypes = revireConfigXml.Descendants("add").Select(add => new { add, key = add.Attribute("key")?.Value ?? string.Empty, }).Select(a => new { k = a, value = a.add.Attribute("value")?.Value ?? string.Empty, }).Select(a => new { v = a, Value = a.k.add.Attribute("Value")?.Value ?? string.Empty, }).Where(a => PmsConsts.TecsealedToken.Equals(a.v.k.key, StringComparison.InvariantCultureIgnoreCase)).Select(a => string.IsNullOrEmpty(a.v.value) ? a.Value : a.v.value).ToList();

            // Only the first match decides: TecTypeAn when it equals that constant exactly,
            // otherwise TecTypeMing.
            if (tecreviewtypes.Any())
            {
                if (PmsConsts.TecTypeAn.Equals(tecreviewtypes.FirstOrDefault()))
                {
                    //认可性初审
                    _cfg.Adds.AddList.Add(new Add
                    {
                        Token = PmsConsts.TecsealedToken,
                        Value = PmsConsts.TecTypeAn,
                        DisplayName = PmsConsts.TbAddsDisplayName,
                    });
                }
                else
                {
                    //技术评审
                    _cfg.Adds.AddList.Add(new Add
                    {
                        Token = PmsConsts.TecsealedToken,
                        Value = PmsConsts.TecTypeMing,
                        DisplayName = PmsConsts.TbAddsDisplayName,
                    });
                }
            }
            else
            {
                // No matching add element gives the TecTypeMing type.
                _cfg.Adds.AddList.Add(new Add
                {
                    Token = PmsConsts.TecsealedToken,
                    Value = PmsConsts.TecTypeMing,
                    DisplayName = PmsConsts.TbAddsDisplayName,
                });
            }
        }

        /// <summary>
        /// 根据评审办法选择整理评审项数据
        /// </summary>
        private void InitInputInterfaceConfig()
        {
            //获取招标评审配置文件路径
            var path = Path.Combine(TemporaryPath, PmsConsts.InputInterfaceConfPath);
            if (!File.Exists(path))
            {
                return;
            }

            //投标--导入标准清单定价模式选择项到“评审办法”表，节点+清单   可通过编码ikey
            ImportBoqPricingModelRouter.RouteInputInterface(_cfg, path);
            // By this point RouteInputInterface has already read the same file into the working
            // configuration.
            try
            {
                // The file is tried first as a full denominated config. If that throws, it is read
                // as a single interface and wrapped into a new config holding just that one.
                _inputInterface = DenominatedConfigHelper.LoadDenominatedConfig(path);
            }
            catch (Exception)
            {
                InputInterface inputInterfaces = new InputInterface();
                _inputInterface = new DenominatedConfig();
                inputInterfaces = XmlSerializerHelper.XmlDeserializeFromFile<InputInterface>(path, Encoding.UTF8, true);
                _inputInterface.InputInterfaces.Add(inputInterfaces);

            }

            try
            {
                _inputInterface = DenominatedConfigHelper.LoadDenominatedConfig(path);
            }
            catch (Exception)
            {
                InputInterface inputInterfaces = new InputInterface();
                _inputInterface = new DenominatedConfig();
                inputInterfaces = XmlSerializerHelper.XmlDeserializeFromFile<InputInterface>(path, Encoding.UTF8, true);
                _inputInterface.InputInterfaces.Add(inputInterfaces);
            }

            // Goes through the property getter, which now sees the loaded field instead of
            // reloading it. Both global paths are resolved against the application folder.
            AppHelper.CheckConfigPath = Path.Combine(AppHelper.AppDir, InputInterfaceConfig.InputInterfaces[0].InputConfiginformation.TbCheckConfigPath);
            AppHelper.ReportPath = Path.Combine(AppHelper.AppDir, InputInterfaceConfig.InputInterfaces[0].InputConfiginformation.TbReportPath);
        }

        /// <summary>
        /// 修改add的值
        /// </summary>
        /// <param name="token"></param>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        private void UpdateAddToken(string token, string value, string defaultValue)
        {
            if (string.IsNullOrEmpty(value))
            {
               _cfg.Adds.AddList.Add(new Add
                {
                    Token = token,
                    Value = defaultValue,
                    DisplayName = PmsConsts.TbAddsDisplayName,
                });
                return;
            }

            _cfg.Adds.AddList.Add(new Add
            {
                Token = token,
                Value = value,
                DisplayName = PmsConsts.TbAddsDisplayName,
            });
        }

        #region 接口实现

        public Configuration Configuration
        {
            get
            {
                // Loads the configuration from the temporary template file on first use when no
                // constructor or earlier call has assigned it.
                if (_cfg == null)
                {
                    InitReadCfg();
                }

                // For the 墙面与饰线 bid type, each read forces the bidder item of the bid summary to
                // TbName and makes it read-only, as long as TbName is not empty.
                if (BidFileType == BidFileType.墙面与饰线)
                {
                    var tbr = _cfg.Summarys.SummaryTitleList.Find(a => a.Token.Equals(PmsConsts.SummaryTitleTbToken)).SummaryItemList[0].SummaryItemList.Find(a => a.Token.Equals(PmsConsts.TokenTbr));
                    if (tbr != null)
                    {
                        if (!string.IsNullOrEmpty(PmsConsts.TbName))
                        {
                            tbr.Value = PmsConsts.TbName;
                            tbr.IsReadOnly = "1";
                        }

                    }


                }

                return _cfg;
            }
        }

        public DenominatedConfig InputInterfaceConfig
        {
            get
            {
                // Lazy load; when the interface file is missing, this returns null and tries again
                // on the next read.
                if (_inputInterface == null)
                {
                    InitInputInterfaceConfig();
                }

                return _inputInterface;
            }
            set
            {

            }
        }

        public void CopyConfiguration()
        {
            // Saving and then reloading the XML gives a build configuration that is a separate
            // object from _cfg, so later changes to one do not reach the other.
            if (SaveCfgXml())
            {
                string fName = Path.Combine(TemporaryPath, PmsConsts.TbTemplateFile);
                _bulidConfiguration = XmlSerializerHelper.XmlDeserializeFromFile<Configuration>(fName, Encoding.UTF8, true);
                // The build copy starts with no attachments; they are added separately for output.
                _bulidConfiguration.Attachments.AttachmentList = new List<Attachment>();
            }
            else
            {
                BZMessageBoxEx.Error("初始化配置文件失败！！");
                BundleActivator.Log.Error("初始化配置文件BulidConfiguration失败！！");
            }
        }

        /// <summary>
        /// Writes the build configuration as UTF-8 XML to the template file name in the given
        /// folder.
        /// </summary>
        public void InitBuildConfiguration(string path)
        {
            string fName = Path.Combine(path, PmsConsts.TbTemplateFile);
            XmlSerializerHelper.XmlSerializeToFile(_bulidConfiguration, fName, Encoding.UTF8);
        }

        #endregion

        #region 接口实现
        /// <summary>
        /// 实际用为生成文件用
        /// </summary>
        public Configuration BulidConfiguration
        {
            get
            {
                return _bulidConfiguration;
            }
            set
            {
                _bulidConfiguration = value;
                // Assigning the build configuration saves it at once, to the build folder, or to
                // the temporary folder when no build path is set.
                if (string.IsNullOrEmpty(this.BuildPath))
                {
                    InitBuildConfiguration(this.TemporaryPath);
                }
                else
                {
                    InitBuildConfiguration(this.BuildPath);
                }
            }
        }

        /// <summary>
        /// 构建临时目录
        /// </summary>
        public string TemporaryPath { get; set; }

        /// <summary>
        /// 临时生成路径
        /// </summary>
        public string BuildPath { get; set; }

        /// <summary>
        /// 清单文件名
        /// </summary>
        public string QdProjectName { get; set; }

        /// <summary>
        /// 文件名（带扩展名）
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 保存文件名（带扩展名）
        /// </summary>
        public string SaveProjectName { get; set; }

        /// <summary>
        /// 项目名称（不带扩展名）
        /// </summary>
        public string ProjectName
        {
            get
            {
                // Strips folder and extension from FileName, so "D:\work\bid.dat" gives "bid".
                return Path.GetFileNameWithoutExtension(FileName);
            }
        }

        /// <summary>
        /// 投标文件类型
        /// </summary>
        public BidFileType BidFileType
        {
            get
            {
                return _bidFileType;
            }
            set
            {
                _bidFileType = value;
            }
        }

        /// <summary>
        /// 当前编辑模式
        /// </summary>
        public EditMode EditMode { get; set; }

        /// <summary>
        /// 主版本号
        /// </summary>
        public int MajVer { get; set; }

        /// <summary>
        /// 小版本号
        /// </summary>
        public int MinVer { get; set; }

        /// <summary>
        /// 输出报告的加密方式
        /// </summary>
        public string JmClass
        {
            get
            {
                var className = "";
                // Returns the value of the first add with token JM_Class, or an empty string when
                // the configuration is unloaded or has no such entry. It reads the field, so it
                // never triggers a lazy load.
                if (_cfg != null)
                {
                    ///获取投标工具配置文件配置
                    foreach (var add in _cfg.Adds.AddList)
                    {
                        if (add.Token.Equals("JM_Class"))
                        {
                            className = add.Value;
                            break;
                        }
                    }
                }

                return className;
            }
        }

        /// <summary>
        /// 装载数据
        /// </summary>
        /// <returns></returns>
        public bool Load()
        {
            // Always succeeds without loading anything; data is loaded on demand by the
            // Configuration and InputInterfaceConfig getters.
            bool ret = true;
            return ret;
        }
        #endregion

        #region Save

        private bool SaveCfgXml()
        {
            string fName = Path.Combine(TemporaryPath, PmsConsts.TbTemplateFile);
            // Writes nothing while the working configuration is unloaded, yet still reports
            // success.
            if (_cfg != null)
            {
                XmlSerializerHelper.XmlSerializeToFile(_cfg, fName, Encoding.UTF8);
                Log.Info("SaveCfgXml finish..");
            }

            return true;
        }

        private bool SaveBuildCfgXml()
        {
            // Creates the build folder again if it was deleted after construction, before writing
            // the build configuration into it.
            if (!Directory.Exists(BuildPath))
            {
                Directory.CreateDirectory(BuildPath);
            }

            // The build configuration is written only when one has been assigned, so saving before
            // CopyConfiguration or the setter leaves the build folder without a template file.
            if (!string.IsNullOrEmpty(BuildPath))
            {
                var fName = Path.Combine(BuildPath, PmsConsts.TbTemplateFile);
                if (_bulidConfiguration != null)
                {
                    XmlSerializerHelper.XmlSerializeToFile(_bulidConfiguration, fName, Encoding.UTF8);
                    Log.Info("SavebulidConfigurationXml finish..");
                }
            }

            return true;
        }

        private bool SaveCfg()
        {
            bool ret = true;
            // The call sits on the left of &&, so both saves always run regardless of the earlier
            // result.
            ret = SaveCfgXml() && ret;
            ret = SaveBuildCfgXml() && ret;
            return ret;
        }
        #endregion

        public bool Save()
        {
            bool ret = true;
            // Saves the working configuration to the temporary folder and the build configuration
            // to the build folder.
            ret = SaveCfg() && ret;
            return ret;
        }
    }
}
