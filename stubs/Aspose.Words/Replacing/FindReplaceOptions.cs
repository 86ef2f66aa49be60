// Stand-in for Aspose.Words.Replacing.FindReplaceOptions: the options of Range.Replace (plain, case-sensitive text here).
namespace Aspose.Words.Replacing
{
    public class FindReplaceOptions
    {
        public bool MatchCase { get; set; } = true;
        public bool FindWholeWordsOnly { get; set; }
    }
}
