using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace AutoBidShared.Json
{
    /// <summary>JSON text to and from the dictionaries the platform flows work with.</summary>
    public static class JsonText
    {
        public static IDictionary<string, object> ParseObject(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(json) as IDictionary<string, object>;
        }

        public static string Serialize(object value)
        {
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(value);
        }
    }
}
