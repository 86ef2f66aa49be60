/*
 * Plain record of one person's text fields, a selectable flag and its raw source dictionary.
 */
namespace AutoBidTool.Selsarix
{
    using System.Collections.Generic;

    internal sealed class SelsarixPerson
    {
        internal string Name, IdNumber, Phone, ApiId, TypeCode;
        internal bool Selectable;
        internal IDictionary<string, object> Raw;
    }
}
