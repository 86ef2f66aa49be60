// Stand-in for Aspose.Words: the Orientation values the template JSON names.
namespace Aspose.Words
{
    public enum Orientation
    {
        Portrait,
        Landscape
    }
}
