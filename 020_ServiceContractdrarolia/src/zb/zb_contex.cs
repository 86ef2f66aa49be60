/*
 * Declares the data context that carries a bid project's configuration sections, paths, file type,
 * edit mode and major/minor version numbers. A builder creates such contexts from a packed file, a
 * source/destination pair, an unzipped folder or with no arguments, and it saves or releases them.
 */
using ServiceContract.drarolia.InputSSWC;
using ServiceContract.drarolia.InputSSWC.Data;
using ServiceContract.drarolia.zb.Review;
using ServiceContract.drarolia.Public;

namespace ServiceContract.drarolia.zb
{
    /// <summary>
    /// 接口功能说明：该接口用于投标的保存和打开动作，在保存和打开时，为了实现后来投标打开格式的兼容性，引用该接口后不仅提供了创建功能，也要求定义版本号的属性
    ///         </summary>      
    public interface IZbDataContext
    {
        Configuration Configuration { get; set; }
        /// <summary>
        /// 含教标的配置
        /// </summary>
        RateIncludedConfig RateIncludedConfig { get; set; }
        /// <summary>
        /// 工程量清单配置
        /// </summary>
        QdConfig QdConfig { get; set; }
        /// <summary>
        /// 投标文件评审集合
        /// </summary>
        ZbReviewConfiguration ReviewConig { get; set; }
        /// <summary>
        /// 界面输入配置
        /// </summary>
        DenominatedConfig InputInterfaceConfig { get; set; }

        tb.BusConf BusConfConfig { get; set; }
        /// <summary>
        /// 临时目录
        /// </summary>
        string TemporaryPath { get; set; }

        string BuildPath { get; set; }
        string QDProjectName { get; set; }
        /// <summary>
        /// 生成的文件名称及路径
        /// </summary>
        string FileName { get; set; }
        /// <summary>
        /// Get-only, unlike the settable QDProjectName and FileName.
        /// </summary>
        string ProjectName { get; }
        /// <summary>
        /// Load and Save report their outcome only as a bool, so a caller must check the result to
        /// detect failure.
        /// </summary>
        bool Load();
        bool Save();
        BidFileType BidFileType { get; set; }
        EditMode EditMode { get; set; }
        int MajVer { get; set; }
        int MinVer { get; set; }
    }

    public interface IZbDataContextBuilder
    {
        /// <summary>
        /// The CreateDataContext overloads differ by input: a packed file with its PackFileType, a
        /// source/destination pair, or an already unzipped path.
        /// </summary>
        IZbDataContext CreateDataContext(string filename, PackFileType filetype);
        IZbDataContext CreateDataContext(string srcfile, string destfile);
        IZbDataContext CreateDataContextByBus();
        /// <summary>
        /// Like the source/destination overload, but also takes a zbfile path.
        /// </summary>
        IZbDataContext CreateTbsContext(string srcfile, string destfile, string zbfile);
        IZbDataContext CreateDataContext(string unzippath);
        bool SaveDataContext(IZbDataContext dataContext);
        /// <summary>
        /// Each release method returns a bool for its outcome; the bid and Kzj variants take a
        /// target file name, while the Bc variant takes only the context.
        /// </summary>
        bool ReleaseBidFile(IZbDataContext dataContext, string filename);
        bool ReleaseBcFile(IZbDataContext dataContext);
        /// <summary>
        /// Yields the PackFileType that the first CreateDataContext overload expects, so a caller
        /// can detect a file's type before creating its context.
        /// </summary>
        PackFileType GetFileType(string filename);
        bool ReleaseKzjFile(IZbDataContext dataContext, string filename);
    }
}
