/*
 * Gathers the bidding tool's shared literals in one static class: segment tokens, file names and
 * extensions, open-file dialog filters, module tokens and labels, XML display names, configuration
 * section and key names, and prompt texts. Alongside them sit mutable static fields that act as
 * process-wide state, such as project details, fee ratios, the CA type and console references,
 * which any code can read or overwrite with no locking. A few fields are built from earlier ones,
 * so their initializers depend on declaration order.
 */
using ServiceContract.drarolia.InputSSWC;
using ServiceContract.drarolia.Rate;
using ServiceContract.drarolia.tb;
using ServiceContract.drarolia.zb;
using ServiceContract.drarolia.zb.Review;
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace ServiceContract.drarolia.Consts
{
	/// <summary>
	/// The class has only static members and no constructor, so new PmsConsts() compiles but gives
	/// an instance with nothing of its own.
	/// </summary>
	public class PmsConsts
	{
        #region token定义

        /// <summary>
        /// 对应业务段
        /// </summary>
        public static string BusToken = "bus";

        /// <summary>
        /// 对应技术段
        /// </summary>
        public static string TecToken = "tec";

        /// <summary>
        /// 对应资信段
        /// </summary>
        public static string CreToken = "cre";

        /// <summary>
        /// 对应资格段
        /// </summary>
        public static string ZgToken = "zg";

        /// <summary>
        /// 其他类别
        /// </summary>
        public static string QtToken = "qt";

        /// <summary>
        /// 对应清单
        /// </summary>
        public static string HasqdToken = "HasQD";

        /// <summary>
        ///是否采用中小综合把我系统
        /// </summary>
        public static string UseZxZtk = "UseZxZtk";

        /// <summary>
        /// 对应围堤
        /// </summary>
        public static string HaswdToken = "HasWD";

        /// <summary>
        /// 对应路堤
        /// </summary>
        public static string HasltToken = "HasLT";

        /// <summary>
        /// 类别
        /// </summary>
        public static string JmToken = "JM_Class";

        /// <summary>
        /// 对应区域
        /// </summary>
        public static string NeedqzToken = "NeedQZ";

        /// <summary>
        /// 对应海域计算
        /// </summary>
        public static string OutwaterToken = "OutWater";

        /// <summary>
        /// 取费里面的主持站系数
        /// </summary>
        public static string AreahostToken = "AreaHost";

        /// <summary>
        ///取费里面的区域动能系数
        /// </summary>
        public static string AreaportToken = "AreaPort";
		
        /// <summary>
        /// 对应技术密封参数，值只能是明标与暗标
        /// </summary>
        public static string TecsealedToken = "tec_sealed";

        /// <summary>
        /// 用于业务标序列合并，合并批量等业务逻辑种使用，如果启动业务标序列合并，所有清单节点都需要有此token
        /// </summary>
        public static string BusMergeOrderToken = "BusMergeOrder";

        /// <summary>
        /// 生成招标文件配置参数用CTemplateName部分参数值的xml section
        /// </summary>
        public static string BuildFileSection = "BuildFile";

        /// <summary>
        ///业务标序列合并模式 所有清单节点顺序字符串
        /// </summary>
        public static string BusMergeOrderNodeOrder = "NodeOrder";

        #endregion

        #region 项目信息操作

        /// <summary>
        /// 缓存项目库CAID名称 由领会项目库首页缓存
        /// </summary>
        public static readonly string TbPrjAgentid = "TB_Prj_AgentID";

        /// <summary>
        /// 缓存项目库负荷人名称 由领会项目库首页缓存
        /// </summary>
        public static readonly string TbPrjFhr = "TB_Prj_Fhr";

        #endregion

        #region 清单PM处理

        /// <summary>
        /// These are bare file names with no folder, so they must be combined with a directory
        /// before use. ZbTemplateFile and TbTemplateFile are separate fields with equal text;
        /// changing one leaves the other as it was.
        /// </summary>
        public static readonly string FilesXml = "Files.xml";
        public static readonly string ZbType = "PMSZB";
        public static readonly string TbType = "PMSTB";
        public static readonly string Pbzbxml = "PBZB.xml";
        public static readonly string Pbzbxsd = "PBZB.xsd";
        public static readonly string ZbTemplateFile = "Configuration.xml";
        public static readonly string TbTemplateFile = "Configuration.xml";
        public static readonly string ReviewConfigurationXml = "ReviewConfiguration.xml";
        public static readonly string SingXml = "sign.xml";
        public static readonly string PdfSignXml = "PdfSignXml.xml";
        public static readonly string CheckPointCfgXml = "CheckPointCfg.xml";
        /// <summary>
        /// The list reference is readonly but its items are not. Add or Remove on it changes the
        /// choices every caller sees for the rest of the process.
        /// </summary>
        public static readonly List<string> PbjghzfsList = new List<string> { "总分", "分值所占比重（%）" };//评标结果汇总方式
        /// <summary>
        /// JsbSeal repeats the texts of TecTypeMing and TecTypeAn as separate literals, so editing
        /// one of the three does not update the others.
        /// </summary>
        public static readonly List<string> JsbSeal = new List<string> { "明标", "暗标" };//技术标密封参数用的值
        public static readonly string TecTypeMing = "明标";//技术
        public static readonly string TecTypeAn = "暗标";//技术
        public static readonly string Jsbdef = "Tec";
        /// <summary>
        /// Both Key and Tokenref come from TecsealedToken. Static initializers run top to bottom
        /// and TecsealedToken is declared earlier, so it is already set here; moving this field
        /// above it would leave both values null. The single instance is shared and its properties
        /// are settable, so a change made through one caller shows up in all.
        /// </summary>
        public static readonly zb.Review.Add TecSealedAdd = new zb.Review.Add
        {
            Text = "技术标密封",
            Key = TecsealedToken,
            Value = "",
            Tokenref = TecsealedToken,
            Datatype = "",
            DisplayName = "TEvalAddNode",
        };

        #endregion

        #region 模版块和相关

        /// <summary>
        /// Token and label are separate fields even where their text is equal, so editing one
        /// leaves the other unchanged.
        /// </summary>
        public static readonly string TokenModuleUpdate = "更新招标文件";
        public static readonly string LabelModuleUpdate = "更新招标文件";//模块标签

        /// <summary>
        /// 不可见节点
        /// </summary>
        public static readonly string TokenModuleManager = "后台管理";//模块Token
        public static readonly string LabelModuleManager = "后台管理";//模块标签

        public static readonly string TokenWorkbenchwindow = "招标文件编制工具";
        public static readonly string LabelWorkbenchwindow = "招标标书编制工具控制台";

        /// <summary>
        /// 不可见节点
        /// </summary>
        public static readonly string TokenUpdatedwindow = "Module.Update";
        public static readonly string LabelUpdatedwindow = "首界面导航窗口.更新模板";//模块标签

        public static readonly string TokenWelcomedwindow = "Welcome";
        public static readonly string LabelWelcomedwindow = "首界面导航窗口";//模块标签

        /// <summary>
        /// Service tokens use dotted English names while module tokens use Chinese text. Both are
        /// compared as written, so case and punctuation must match exactly.
        /// </summary>
        public static readonly string TokenServiceBuilder = "Service.ConsoleBuilder";
        public static readonly string LabelServiceBuilder = "提供工作窗口Builder辅助服务";//模块标签

        public static readonly string TokenServiceDatacontext = "Service.DataContext";
        public static readonly string LabelServiceDatacontext = "提供DataContext辅助服务";//模块标签

        public static readonly string TokenMoudleDefault = "default";
        public static readonly string LabelMoudleDefault = "default";

        /// <summary>
        /// TokenModuleSummary, RefModuleSummary and TokenModuleXmxx all hold the same text, so
        /// comparing a token against any of them gives the same result.
        /// </summary>
        public static readonly string TokenModuleSummary = "项目信息";
        public static readonly string LabelModuleSummary = "项目信息";//模块标签
        public static readonly string RefModuleSummary = "项目信息";//模块标签

        public static readonly string TokenModuleBrowser = "浏览招标";
        public static readonly string LabelModuleBrowser = "浏览招标";//模块标签
        public static readonly string RefModuleBrowser = "浏览招标";//模块标签

        public static readonly string TokenModuleXmxx = "项目信息";

        public static readonly string TokenFileInformation = "文件信息";

        public static readonly string TokenHardware = "硬件信息";
        public static readonly string TokenTbhInformation = "投标函填入信息";

        public static readonly string TokenModuleDoc = "Word模块";
        public static readonly string LabelModuleDoc = "Word文件流程";//模块标签

        public static readonly string TokenModulePdf = "PDF模块";
        public static readonly string LabelModulePdf = "PDF文件浏览块";//模块标签

        public static readonly string TokenModuleAssessmentItem = "重点评审项";

        public static readonly string TokenModuleTbs = "工程量清单模块";
        public static readonly string TokenModuleBzsm = "编制说明";
        public static readonly string TokenModuleTbh = "投标函";

        public static readonly string TokenModuleZiXinBiao = "诚信库";

        public static readonly string TokenModuleZbs = "工程量清单Zbs模块";
        public static readonly string TokenModuleXml = "工程量清单Xml模块";
        /// <summary>
        /// 招标资源
        /// </summary>
        public static readonly string TokenResourceDocument = "招标文件";
        public static readonly string TokenResourceAdddocument = "补充文件";
        /// <summary>
        /// StrExtProject and ExtZbprj hold the same extension. Extensions carry the leading dot, so
        /// they can be appended to a file name directly or compared with Path.GetExtension output,
        /// for example .招标项目 from a.招标项目.
        /// </summary>
        public static readonly string StrExtProject = ".招标项目";
        public static readonly string ExtWord = ".doc";//后缀
        public static readonly string ExtWorddocx = ".docx";//后缀
        /// <summary>
        /// ExtPdf and ExtPdf2 keep both letter cases, as do the PM and XML pairs, for
        /// case-sensitive comparisons. A mixed case such as .Pdf matches neither.
        /// </summary>
        public static readonly string ExtPdf = ".pdf";//后缀
        public static readonly string ExtPdf2 = ".PDF";//后缀
        public static readonly string ExtPm = ".pm";//后缀
        public static readonly string ExtHtml = ".html";
        public static readonly string ExtPm2 = ".PM";//后缀
        public static readonly string ExtXml = ".xml";//后缀
        public static readonly string ExtXml2 = ".XML";//后缀
        public static readonly string Extsszb = ".sszb";
        public static readonly string Extsstb = ".sstb";
        public static readonly string Newsstb = "New.sszb";
        public static readonly string ExtZbprj = ".招标项目";//后缀
        public static readonly string ExtAddprj = ".补充工程项目";//后缀
        #endregion

        #region 解密序列号信息
        public static string ZbKey = "<ZB_KEY>";
        public static string ZbJmClass1 = "000000";
        public static string ZbJmClass2 = "111111";
        #endregion

        #region 多计价文件处理相关
        /// <summary>
        /// The full extensions in this region are written out rather than built from their parts.
        /// ExtZbprj .招标项目 plus ExtZbprjExtend (非正式招标文件) equals ExtZbprjEx only while the separate
        /// literals are kept in step.
        /// </summary>
        public static readonly string TokenModuleMoreJj = "多计价模块";

        //控制价多计价文件
        public static readonly string TokenModuleKzjMoreJj = "控制价多计价模块";

        /// <summary>
        ///后缀 清三计价招标项目表
        /// </summary>
        public static readonly string ExtZbprjEx = ".招标项目(非正式招标文件)";

        /// <summary>
        ///后缀 清三计价交易项目表
        /// </summary>
        public static readonly string ValtaToExtZbprjEx = ".交易项目(非正式交易文件)";

        /// <summary>
        /// 后缀 清三计价补充工程项目非正式文件
        /// </summary>
        public static readonly string ExtAddprjEx = ".补充工程项目(非正式补充文件)";

        /// <summary>
        /// 后缀
        /// </summary>
        public static readonly string ExtZbprjExtend = "(非正式招标文件)";

        /// <summary>
        ///后缀
        /// </summary>
        public static readonly string ExtAddprjExtend = "(非正式补充文件)";

        /// <summary>
        ///后缀
        /// </summary>
        public static readonly string ExtKzjprjExtend = "(非正式控制价文件)";

        /// <summary>
        /// 后缀
        /// </summary>
        public static readonly string ExtTbprjEx = ".投标项目(非正式投标文件)";

        /// <summary>
        /// 后缀
        /// </summary>
        public static readonly string ValtaToExtTbprjEx = ".响应项目(非正式响应文件)";

        /// <summary>
        /// 后缀
        /// </summary>
        public static readonly string ExtTbprj = ".投标项目";

        /// <summary>
        ///后缀
        /// </summary>
        public static readonly string ContainsExtAddPrj = "补充工程";

        /// <summary>
        /// 后缀
        /// </summary>
        public static readonly string ContainsExtZbPrj = "招标工程";

        /// <summary>
        /// 后缀
        /// </summary>
        public static readonly string ContainsExtAddFile = "补充文件";

        /// <summary>
        /// 后缀
        /// </summary>
        public static readonly string ContainsExtZbFile = "招标文件";

        /// <summary>
        /// 后缀
        /// </summary>
        public static readonly string ContainsExtKzjFile = "控制价";

        /// <summary>
        /// 后缀
        /// </summary>
        public static readonly string ExtKzjprjEx = ".控制价";
        /// <summary>
        /// 招标
        /// </summary>
        public static readonly string ReviewTokenrefBus = "bus";

        /// <summary>
        /// These review tokenrefs repeat the text of BusToken, TecToken and CreToken as independent
        /// literals, and unlike those tokens they are readonly.
        /// </summary>
        public static readonly string ReviewTokenrefTec = "tec";

        public static readonly string ReviewTokenrefCre = "cre";

        #endregion

        #region Word版本号

        /// <summary>
        /// Version numbers are plain ints rather than an enum, so any other integer passes without
        /// a compile-time check.
        /// </summary>
        public static readonly int TokenBidVersion = 0; //招标
        public static readonly int TokenAdditionalVersion = 1; //补充

        #endregion

        #region 数据缓存专用标签值

        /// <summary>
        /// There are four consecutive cache tags, 0 to 3. A new tag needs an unused value, because
        /// two equal tags could not be told apart.
        /// </summary>
        public static readonly int VariableTypePrjinfo = 0; //项目基本信息
        public static readonly int VariableTypeInvitationbid = 1; //投标函数据
        public static readonly int VariableTypeEvaluation = 2; //评标配置参数数据
        public static readonly int VariableTypeEvaluationparam = 3; //评标办法数据

        #endregion

        #region 文件过滤器

        /// <summary>
        /// Dialog filters use the description|patterns form: text before the bar is shown, and the
        /// semicolon-separated patterns after it do the matching. The patterns use Chinese
        /// extensions, so x.招标文件 matches *.招标文件.
        /// </summary>
        public static readonly string FilterZbprjandrsefile =
            "工程文件(*.招标项目;*.招标项目(非正式招标文件);*.补充工程项目;*.补充工程项目(非正式补充文件)" +
            "*.招标文件;*.资格预审文件;*.采购文件;*.补充文件;*.资格预审补充文件;.采购补充文件" +
            "|*.招标项目;*.招标项目(非正式招标文件);*.补充工程项目;" +
            "*.补充工程项目(非正式补充文件);*.招标文件;*.资格预审文件;*.采购文件;" +
            "*.补充文件;*.资格预审补充文件;*.采购补充文件;*.控制价;*.控制价(非正式控制价文件);";


        /// <summary>
        /// The adjacent literals are joined at compile time into one string containing a single
        /// bar, which gives one filter entry.
        /// </summary>
        public static readonly string FilterTbprjandrsefile = "投标文件(*.投标工程;*.投标工程(非正式投标文件);" +
                                                              "*.投标文件;*.已加密投标文件;" +
                                                              "*.未加密投标文件;" +
                                                              "*.已加密资格预审申请文件;" +
                                                              "*.未加密资格预审申请文件)" +
                                                              "|*.投标工程;*.投标工程(非正式投标文件);" +
                                                              "*.投标文件;*.已加密投标文件;*.未加密投标文件;" +
                                                              "*.已加密资格预审申请文件;*.未加密资格预审申请文件";

        //招标文件包括招标文件和招标补充文件
        public static readonly string FilterZbfile = "招标标书(*.招标文件;*.补充文件;*.资格预审文件;" +
                                                     "*.资格预审补充文件;*.交易文件;*.采购文件;.采购补充文件)|*.招标文件;*.补充文件;" +
                                                     "*.资格预审文件;*.资格预审补充文件;*.交易文件;*.采购文件;*.采购补充文件";

        public static readonly string FilterWord = "Word(*.doc)|*.doc";
        public static readonly string FilterPdf = "PDF(*.pdf)|*.pdf";
        /// <summary>
        /// FilterZbqd holds two description|pattern pairs joined by a bar, so a dialog shows two
        /// choices, zbs and tbs. The other filters here give one choice each.
        /// </summary>
        public static readonly string FilterZbqd = "招标清单(*.zbs)|*.zbs|" +
                                                   "投标清单(*.tbs)|*.tbs";

        /// <summary>
        /// The %s marks are not string.Format placeholders, which use {0}. Filling them takes a
        /// text replace; for example, Replace("%s", ".招标文件") gives 招标文件(*.招标文件)|*.招标文件.
        /// </summary>
        public static readonly string FilterZbreleasefile = "招标文件(*%s)|*%s";
        public static readonly string FilterAdditionalfile = "补充文件(*%s)|*%s";
        public static readonly string FilterWordorpdf = "Word/PDF(*.doc;*.pdf)|*.doc;*.pdf";
        public static readonly string FileDefaultpdf1 = "DEFAULT1.PDF";
        public static readonly string FileDefaultpdf2 = "DEFAULT2.PDF";

        #endregion

        #region 文件,路径名称

        //模板格式
        public static readonly string PathTemplate = @"templates\";
        public static readonly string RefModuleWordBid = "Word";

        public static readonly string RefModuleWordAdditional = "WordAdditional";

        //打开补充文件时名称引用
        public static readonly string RefModuleWordOpen = "Additional";

        public static readonly string RefModulePdfBid = "Pdf";
        public static readonly string RefModulePdfAdditional = "PdfAdditional";
        /// <summary>
        /// The ini file name and the softversion key are kept apart, so either can change without
        /// the other.
        /// </summary>
        public static readonly string FileVersion = "version.ini";
        public static readonly string VersionSoftversion = "softversion";

        #endregion
    

        #region 评标定义文件

        /// <summary>
        /// EvalDir ends with a backslash, so EvalDir plus ReviewRepositoryXml gives the relative
        /// path Evaluation\ReviewRepository.xml. Backslash is a separator only on Windows.
        /// </summary>
        public static readonly string EvalDir = @"Evaluation\";
        public static readonly string ReviewFlowRepositoryXml = "ReviewFlowRepository.xml";
        public static readonly string ReviewMethodRepositoryXml = "ReviewMethodRepository.xml";
        public static readonly string ReviewRepositoryXml = "ReviewRepository.xml";

        public static readonly string TokenReviewTjDef = "推荐中标候选人";
        public static readonly string TokenReviewTjParam = "评标参数";
        public static readonly string TokenReviewTj = "TJ";
        public static readonly string NodeTokenPbMtd = "评标办法";

        #endregion

        #region 节点Token名称定义

        /// <summary>
        /// zb, tb and zbFj reappear with the same text as SummaryTitleToken, SummaryTitleTbToken
        /// and SummaryTitlezbFjToken, and zb and tb again as FileZbToken and FileTbToken. Each is
        /// its own field.
        /// </summary>
        public static readonly string NodeTokenZb = "zb";
        public static readonly string NodeTokenTb = "tb";
        public static readonly string NodeTokenFileInfo = "FileInfo";
        public static readonly string NodeTokenZbFj = "zbFj";

        #endregion


        /// <summary>
        /// The leading DirectorySeparatorChar gives \Config.ini on Windows. Appending it to a
        /// folder with no trailing separator, such as C:\App, yields C:\App\Config.ini. Passing it
        /// to Path.Combine instead returns \Config.ini alone, because a rooted second part discards
        /// the first.
        /// </summary>
        public static readonly string ConfigIniFile = System.IO.Path.DirectorySeparatorChar + "Config.ini";

        #region 附件token

        public static readonly string TokenAttachmentTemplateGrademethod = "评标办法配置";

        #endregion




        public static readonly string BusConfPath = "BusConf.xml";

        /// <summary>
        /// Fee ratios and amounts start at zero and are plain mutable statics. The last value
        /// written from any module is what every reader gets, and nothing here resets them between
        /// projects.
        /// </summary>
        public static double ZjUp = 0;//主持站上浮比例
        public static double ZjDown = 0;//主持站下浮比例
        public static double DjUp = 0;//动能中心上浮
        public static double DjDown = 0;//动能中心下浮
        public static double GcyqxFee = 0;//工程质量保证金金额
        public static double Aqscf = 0;//安全生产费
        /// <summary>
        /// This CaType is a short and is separate from the ProjectCaType field further down, which
        /// holds a value of the CaType type.
        /// </summary>
        public static short CaType = 0;//取CA类型参数


        public static readonly string ZBboqQd = "招标工程量清单";
        public static readonly string ZBboqQDpm = "招标工程量清单PM";
        #region 附件名


        /// <summary>
        /// AttachmentZbDisplayName is also read by SignatureZbPdf further down, which needs it
        /// declared first.
        /// </summary>
        public static readonly string AttachmentZbDisplayName = "TzbAttachment";//招标附件节点

        public static readonly string zbSingTenderDisplayName = "TzbSingTender";//投标参数节点

        public static readonly string zbSummaryItemDisplayName = "TzbSummaryItem";//投标报价汇总条节点

        /// <summary>
        /// ZbsUnZipPath and TempUnZipPath are bare folder names, relative to whatever base they are
        /// joined with.
        /// </summary>
        public static readonly string ZbsUnZipPath = "BillofQuantities";//压缩包解压目录 

        #endregion
        #region 报价取费配置表

        /// <summary>
        /// 报价取费配置xml
        /// </summary>
        public static ArrayOfPmsShowFee ShowFeexml = new ArrayOfPmsShowFee();

        /// <summary>
        /// ShowFeexmlPath is a writable file name. The ArrayOfPmsShowFee object declared just above
        /// is one freshly constructed instance shared by every reader.
        /// </summary>
        public static string ShowFeexmlPath = "ProjectShowFee.xml";

        public static readonly string SummaryReport = "工程项目投标总价表（汇总表）.pdf";

        public static readonly string TempUnZipPath = "TempUnZip";//临时解压目录

        public static readonly string UnZipZbsPassWord = "<ZIP_PASSWORD>";//临时解压密码
        #endregion

        public static readonly string RateConfig = "RateIncludedConfig.xml";
        public static readonly string ZbNotice = "招标公告";
        public static readonly string ZbFile = "招标文件";
        public static readonly string ZbBoq = "工程量清单";
        /// <summary>
        /// Zbpdf must stay declared above SignatureZbPdf, whose Value copies it when the static
        /// fields initialize in textual order.
        /// </summary>
        public static readonly string Zbpdf = "zb.pdf";

        #region 清单扩展项配置

        /// <summary>
        /// A single QdConfig instance is created at type load and shared by all callers. Replacing
        /// the field swaps it for everyone.
        /// </summary>
        public static QdConfig QdConfig = new QdConfig();

        #endregion

        #region 这是

        /// <summary>
        /// These project details are static strings with no initializer, so each is null until some
        /// code assigns it. Reading PrjName.Length before then throws NullReferenceException.
        /// </summary>
        public static string PrjTemplate;
        public static string PrjZbr;
        public static string PrjName;
        public static string PrjCode;
        public static string PriceUnit;
        public static string BidderDateUnit;
        public static string SectionName;
        public static string BidId;
        public static string SectionCode;
        public static string AgencyName;
        public static string ZbdlFddbr;
        public static string FilePath;
        public static string FileName;
        public static string BidderPrice;
        public static string DownLoadFilePath;
        public static string ProjectdayUnit;

        #endregion


        /// <summary>
        /// It starts as an empty string rather than null, so string methods on it work before a
        /// selection is stored.
        /// </summary>
        public static string ChoseQdGuid ="";

        #region 投标文件保证金
        /// <summary>
        /// The deposit is zero until assigned. It is a double, so sums can carry binary rounding
        /// error; for example, 0.1 + 0.2 gives 0.30000000000000004.
        /// </summary>
        public static double TbZj = 0;
        #endregion

        #region  签章字符串定义
        public static readonly string SignCancel = "取消签章";
        public static readonly string SignDefine = "确定签章";
        /// <summary>
        /// The Attachment declared below reads Zbpdf and AttachmentZbDisplayName, which initialize
        /// earlier. It is a single shared instance whose properties callers can set.
        /// </summary>
        public static readonly string DefautSignDefine = "签章";


        /// <summary>
        /// 签章附件信息
        /// </summary>
        public static readonly Attachment SignatureZbPdf = new Attachment
        {
            Token = "招标文件PDF",
            Value = Zbpdf,
            DisplayName = AttachmentZbDisplayName
        };

        #endregion

        #region 各种附件名称定义

        /// <summary>
        /// TbName and CaSnValue are null until assigned. CaSnValue is separate from the CaSn entry
        /// of ValidationInfo.
        /// </summary>
        public static string TbName;

        public static string CaSnValue;
        #endregion

        /// <summary>
        /// These are null until assigned, and Path.Combine with a null argument throws
        /// ArgumentNullException.
        /// </summary>
        public static string QdXmmc;
        public static string SummaryReportPath;
        public static string SummaryReportBuildPath;
        public static string TitleReportPath;
        public static string TitleReportBuildPath;

        /// <summary>
        /// These two are const, so their text is copied into each compiled caller. Changing the
        /// text requires rebuilding every referencing assembly, unlike the static readonly fields
        /// around them.
        /// </summary>
        public const string TradeRegionCode = "tradeRegionCode";
        public const string JJGF = "JJGF";

        /// <summary>
        /// As a bool static it is false by default, and it can be written from anywhere.
        /// </summary>
        public static bool IsOpen;

        /// <summary>
        /// The console references start null and are shared process-wide, so code that reads them
        /// before assignment gets null.
        /// </summary>
        public static ITbConsole PmsConstsTbConsole;
        public static IZbConsole PmsConstsZbConsole;

        /// <summary>
        /// CA类别 区分不同CA厂商平台
        /// </summary>
        public static CaType ProjectCaType;

        /// <summary>
        /// The group keys are strings, so matching is by text: 60000 and 060000 are different keys.
        /// </summary>
        public static readonly string TjzbhxrMethodGroupKey = "60000";//推荐中标候选人的评标分组KEY

        public static readonly string RwffzMethodGroupKey = "10000";//任务分析的评标分组KEY
        #region 生成总价表相关节点token

        public static readonly string SummaryTitleToken = "zb";

        public static readonly string SummaryTitlezbFjToken = "zbFj";

        public static readonly string SummaryTitleTbToken = "tb";

        #endregion

        #region 导入清单检查提示

        public static readonly string CheckMessageGcxx = "必填项，当前值为空";
        public static readonly string CheckIdCard = "身份证号格式校验不通过";
        public static readonly string CheckBidderDate = "请检查工期是否完整填写单位";
        /// <summary>
        /// The text begins with a full-width comma, so appending it to a name gives, for example,
        /// 工程A，未导入工程中.
        /// </summary>
        public static readonly string CheckMessageImport = "，未导入工程中";
        public static readonly string CheckMessageAttachmentTemplateGrademethod = "不存在评标办法配置文件";
        public static readonly string CheckMessageTokenref = "节点流程标志为空";
        public static readonly string CheckProject = "清单工程名称与项目信息工程名称不一致";

        #endregion

        #region PMS项目信息token定义

        /// <summary>
        /// TokenHardWareInfo and TokenHardwareInfo differ in text, HardWareInfo versus
        /// TB_HardwareInfo, and are not interchangeable.
        /// </summary>
        public static readonly string TokenZbProjectName = "ZB_Prj_ProjectName";
        public static readonly string TokenZbProjectBm = "ZB_Prj_ProjectCode";
        public static readonly string TokenZbSectionName = "ZB_Prj_SectionName";
        public static readonly string TokenZbSectionCode = "ZB_Prj_SectionCode";
        public static readonly string TokenZbPrjZbr = "ZB_Prj_Zbr";
        public static readonly string TokenZbPrjBzDate = "ZB_Prj_BzDate";
        public static readonly string TokenTbPrjSingerPolicy = "TB_Prj_SingerPolicy";
        public static readonly string TokenTbzj = "TB_Prj_BidderPrice";
        public static readonly string TokenTbxfl = "TB_Prj_Xfl";
        public static readonly string TokenHardWareInfo = "HardWareInfo";
        public static readonly string TokenTbr = "TB_Prj_Tbr";
        public static readonly string TokenHardwareInfo = "TB_HardwareInfo";
        public static readonly string TokenHardwareInfoJson = "HardWareInfoJson";
        public static readonly string TokenAdressInfo = "TB_AdressInfo";
        #endregion
        
        //投标报价汇总条
        public static readonly string TokenTbsProjectName = "Prj_ProjectName";
        /// <summary>
        /// The summary-bar tokens drop the ZB_ or TB_ prefix for the project name and price, while
        /// TokenToolCode keeps TB_Prj_.
        /// </summary>
        public static readonly string TokenToolCode = "TB_Prj_ToolCode";
        public static readonly string TokenTbsTbzj = "Prj_BidderPrice";

        public static readonly string DirectoryTbh = "BidLletter";
      

        public static readonly string SignatureModel = "Signature";//签章模块
        public static readonly string PdfPrintModel = "PdfPrint";//Pdf一键打印模块


        #region 清单对比结果xml节点定义

        /// <summary>
        /// These codes are compared as strings, so 01 and 1 are different.
        /// </summary>
        public static readonly string TokenQdName = "01";
        public static readonly string TokenSign = "02";
        #endregion

        #region xml 节点DisplayName
        /// <summary>
        /// DisplayName values tag XML nodes by kind. The Tzb and Ttb prefixes keep names such as
        /// TzbNode and TtbNode distinct.
        /// </summary>
        public static readonly string ZbNodeDisplayName = "TzbNode";
        public static readonly string TtbEvaluationPointNodeDisplayName = "TtbEvaluationPointNode";
        public static readonly string TtbEvaluationPointDisplayName = "TtbEvaluationPoint";
        public static readonly string TbSummaryTitleDisplayName = "TtbSummaryTitle";
        public static readonly string TbSummaryItemDisplayName = "TtbSummaryItem";
        public static readonly string TbAttachmentDisplayName = "TtbAttachment";
        public static readonly string TbDirectoryDisplayName = "TtbDirectory";
        public static readonly string TbNodeDisplayName = "TtbNode";
        public static readonly string TbAddsDisplayName = "TtbAdd";
        public static readonly string TbSingTenderDisplayName = "TtbSingTender";
        

        #endregion

        #region 附件节点token定义

        /// <summary>
        /// This holds the same text as the Token of SignatureZbPdf, but as a separate literal.
        /// </summary>
        public static readonly string AttachmentTokenZbFilePdf = "招标文件PDF";

        public static readonly string AttachmentTokenQdXml = "招标工程量清单XML";

        public static readonly string AttachmentTokenQdpmYbj = "已标价工程量清单PM";
        #endregion

        #region 目录节点文本

        public static readonly string DirectoryTextbus = "商务标";
        public static readonly string DirectoryTexttec = "技术标";
        public static readonly string DirectoryTextcre = "资信标";

        public static readonly string DirectoryTextzg = "资格审查";
        public static readonly string DirectoryTextQt = "其他";

        #endregion

        #region 提示文本

        public static readonly string ImportPdfFile = "请导入PDF文件";
        /// <summary>
        /// The invalid-name string declared below is verbatim, so the doubled quote is one
        /// character. It holds nine characters, backslash, slash, colon, asterisk, question mark,
        /// quote, less-than, greater-than and bar, and can be passed to IndexOfAny as a char array.
        /// </summary>
        public static readonly string ImportQd = "已标价工程量清单";

        /// <summary>
        /// 文件名无效
        /// </summary>
        public static readonly string InValidFileChar = @"\/:*?""<>|";

        /// <summary>
        /// 招标类型
        /// </summary>
        public static readonly string FileZbToken = "zb";

        /// <summary>
        /// 投标类型
        /// </summary>
        public static readonly string FileTbToken = "tb";

        /// <summary>
        /// 控制价类型
        /// </summary>
        public static readonly string FileKzjToken = "kzj";

        #endregion

        #region 胜算招标投标

        public static readonly string SszbProjectXml = "Projects.xml";

        /// <summary>
        /// 文件水印
        /// </summary>
        public static readonly long Csig = 201907181;

        /// <summary>
        /// 文件分隔
        /// </summary>
        public static readonly long Lsig = 190718120;

        /// <summary>
        /// 文件结束
        /// </summary>
        public static readonly long Esig = 718120190;

        /// <summary>
        /// 胜算招标
        /// </summary>
        public static readonly string TokenSszb = "胜算招标";

        /// <summary>
        /// 胜算投标
        /// </summary>
        public static readonly string TokenSstb = "胜算投标";

        #endregion

        #region 报告参数config
        //报告配置
        public static readonly string ReportConfig = "ReportConfig.xml";

        #region 招标
        //专家评审费二次分配
        public static readonly string ZbFjPrjZbkzj = "Prj_Zbkzj";

        //专家评审费的意思
        public static readonly string ZbFjPrjysshj = "prj_ysshj";

        //专家评审费的比例分布
        public static readonly string ZbFjPrjbxfbf = "prj_bxfbf";

        //专家评审费二次分配标准
        public static readonly string ZbFjztxflstdf = "zt_xfl_stdf";
        #endregion

        #region 投标函
        //注册一体机金额
        public static readonly string ZbFjztgcflsxstdf = "zt_gcflsx_stdf";

        //年度注册一体机支出金额
        public static readonly string ZbFjztgcflxxstdf = "zt_gcflxx_stdf";
        #endregion
        #region 招标注册一体机


        //年度注册一体机租赁支出金额
        public static readonly string ZbFjlsgcsxstdf = "zt_lsgcsx_Stdf";

        //注册一体机租赁金额
        public static readonly string ZbFjlsgcxxstdf = "zt_lsgcxx_Stdf";

        /// <summary>
        /// This key and the fee keys after it are matched by exact text. Those after it are not
        /// readonly, so an assignment anywhere changes the key every later lookup uses.
        /// </summary>
        public static readonly string ZbFjZgtbxj = "zt_ZbZgXj";

        //投标工程风险系数
        public static string TbBjXs = "";

        //工程质量保证金
        public static string ZbFjGcyqx = "zt_gcfl_Gcyqx";

        //安全生产费
        public static string ZbFjAqscf = "zt_gcfl_Aqscf";

        //代收增容费
        public static string ZbFjDszrx = "zt_gcfl_Dszrx";

        //代收增容费
        public static double DszrxTotal = 0;
        #endregion

        #endregion


        #region 投标函

        /// <summary>
        /// 标书签章检查
        /// </summary>
        public static Dictionary<string, string> ValidationInfo = new Dictionary<string, string>()
        {
            {"CaSn",""},
        };

        /// <summary>
        /// ValidationInfo CaSnToken属性值
        /// </summary>
        public static readonly string CaSnToken = "CaSn";

        /// <summary>
        /// ValidationInfoCaValidToken属性值
        /// </summary>
        public static readonly string CaValidToken = "Valid";
        

        #endregion

        #region 投标函投递文件
        /// <summary>
        /// These are relative Windows paths written as literals rather than built from
        /// DirectoryTbh, so changing DirectoryTbh leaves them as they are. BidLletterConfigXml is
        /// the bare name of the same config file.
        /// </summary>
        public static readonly string BidLletterConfig = @"BidLletter\BidLletterConfig.xml";
        public static readonly string BidLletterConfigXml = "BidLletterConfig.xml";
        public static readonly string BidLletterFile = @"BidLletter\投标函.pdf";
        #endregion

        #region 投标检查配置

        public static readonly string NoInputText = "未填写";

        /// <summary>
        /// The configuration names here are held in writable static strings, so any code can
        /// repoint a lookup by assigning one.
        /// </summary>
        public static string BasisFunction = "BasisFunction";
        public static string CheckBillOfQuantities = "CheckBillOfQuantities";

        public static string QuavariaSettingsSectionGroup = "quavariaSettings";

        public static string BoqDataExchangeSettingsSection = "boqDataExchangeSettings";

        public static string ValidationRulesKey = "validationRules";


        public static string CaSettingsSection = "caSettings";

        public static string ForceJmClassKey = "forceJmClass";

        public static string JmClassKey = "jmClass";

        public static string FileSettingSection = "fileSetting";

        public static string SupportedVersionKey = "supportedVersion";

        public static string CheckAreaNameKey = "checkAreaName";

        public static string CheckAreaNoKey = "checkAreaNo";

        public static string CheckAliasNameKey = "checkAliasName";

        public static string CheckJmClassKey = "checkJmClass";

        public static string CheckJmClassTypeKey = "checkJmClassType";

        /// <summary>
        /// CheckJmClassValueKey and JmClassKey both hold jmClass, so either one finds the same
        /// entry.
        /// </summary>
        public static string CheckJmClassValueKey = "jmClass";
        #endregion

        public static readonly string InputInterfaceConfPath = "InputInterface.xml";
    }
}
