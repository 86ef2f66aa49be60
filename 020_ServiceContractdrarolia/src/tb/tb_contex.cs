using ServiceContract.drarolia.Public;
using ServiceContract.drarolia.zb;

namespace ServiceContract.drarolia.tb
{
    /// <summary>
    /// 投标文件数据集
    /// </summary>
    public interface ITbDataContext
    {
        Configuration Configuration { get; }
        Configuration BulidConfiguration { get; set; }
        DenominatedConfig InputInterfaceConfig { get; set; }
        void CopyConfiguration();
        void InitBuildConfiguration(string path);
        string TemporaryPath { get; set; }
        string BuildPath { get; set; }
        string QdProjectName { get; set; }
        string FileName { get; set; }
        string SaveProjectName { get; set; }
        string ProjectName { get; }
        string JmClass { get; }
        bool Load();
        bool Save();
        BidFileType BidFileType { get; set; }
        EditMode EditMode { get; set; }
        int MajVer { get; set; }
        int MinVer { get; set; }
    }

    public interface ITbDataContextBuilder
    {
        ITbDataContext CreateDataContext(string rootpath, string filename);
        ITbDataContext CreateDataContext(IZbDataContext zbDataContext, string filename);
        PackFileType GetFileType(string filename);
        bool ReleaseBidFile(ITbDataContext tbDataContext, string filename);
        bool SaveDataContext(ITbDataContext dataContext);
        bool SaveDataContextUseBuild(ITbDataContext dataContext);
        bool ValidateFileBeforeEncrypt(ITbDataContext dataContext);
        bool ValidateFileAfterEncrypt(ITbDataContext dataContext, string fileName = null);
    }

    public interface ITbConsleBuilder
    {
        bool Build(ITbConsole console, ITbDataContext dataContext);
        void ReBuildBc(ITbConsole console, ITbDataContext dataContext);
    }

    public interface ITbConsole
    {
        ITbDataContext TbDataContext { get; set; }
        ITbModuleContext AddModuleContext(FileDirectory fileDirectory);
    }

    public interface ITbModuleContext
    {
        ITbModuleContext AddModuleNode(Node pnode, Node node);
    }
}

namespace ServiceContract.drarolia.FileValidation
{
    /// <summary>
    /// 投标文件加密前后的验证服务（按服务标识注册）
    /// </summary>
    public interface ITbFileValidationService
    {
        bool Validate(string fileName, object context);
        string GetErrorMessage();
    }
}
