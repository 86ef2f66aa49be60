/*
 * Plain holder for editable, rescue and formal file paths and the formal MD5.
 */
namespace AutoBidTool.Selsarix
{
    internal sealed class SelsarixPackageResult
    {
        internal string EditablePath;
        internal string RescuePath;
        internal string FormalPath;
        internal string FormalMd5;
    }
}
