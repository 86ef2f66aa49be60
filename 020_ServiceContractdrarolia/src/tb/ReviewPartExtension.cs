/*
 * Bitwise test that every flag in containsPart is set in reviewPart; an empty containsPart always
 * matches.
 */
using ServiceContract.drarolia.zb;

namespace ServiceContract.drarolia.tb
{
    public static class ReviewPartExtension
    {
        public static bool Contains(this ReviewPart reviewPart, ReviewPart containsPart)
        {
            return (reviewPart & containsPart) == containsPart;
        }
    }
}
