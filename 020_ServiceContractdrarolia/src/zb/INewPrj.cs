/*
 * Declares two property-only contracts describing a new project's source and destination file
 * names and source type; the extended one adds project name, GUID, version and three get-only
 * members that callers can read but not assign.
 */
namespace ServiceContract.drarolia.zb
{
    public interface INewPrj
    {
        string SrcFileName { get; set; }//不含扩展名
        string DestFileName { get; set; }
        string SouFileType { get; set; }//资格预审,标段文件,范本文件,概算运算文件
    }

    public interface INewPrjEx
    {
        string SrcFileName { get; set; }
        string DesFileName { get; set; }
        string SouFileType { get; set; }
        string ProjectName { get; set; }
        string ProjectGuid { get; set; }
        string Zbfile { get; set; }
        string ProjectVers { get; set; }
        string ZbFileUnZipPath { get; }
        SummaryTitle ZbFj { get; }
        Adds ZbAdds { get; }
    }
  
}
