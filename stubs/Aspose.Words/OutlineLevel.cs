// Stand-in for Aspose.Words: the OutlineLevel values the template JSON names.
namespace Aspose.Words
{
    public enum OutlineLevel
    {
        Level1,
        Level2,
        Level3,
        Level4,
        Level5,
        Level6,
        Level7,
        Level8,
        Level9,
        BodyText
    }
}
