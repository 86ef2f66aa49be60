/*
 * JSON shape in which the "status" key holds an array of objects, each with its own "status" and
 * "message" strings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ServiceContract.drarolia.Public
{
    public class InfoDictionary
    {
        [JsonProperty("status")]
        public List<UseInfo> Status { get; set; }
    }

    public class UseInfo
    {
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
