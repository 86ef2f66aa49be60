// Stand-in for Aspose.Words: the HeightRule values the template JSON names.
namespace Aspose.Words
{
    public enum HeightRule
    {
        AtLeast,
        Exactly,
        Auto
    }
}
