using System;
using System.Text.RegularExpressions;
using ServiceContract.drarolia;

namespace AutoBidValtatoCli
{
    /// <summary>What the official client guarantees of a response configuration before it names and seals the file.</summary>
    internal static class ClientParity
    {
        /// <summary>The client's TbGuid is the first group of a GUID in upper case (8 hex digits); it names the file and is the PDF watermark.</summary>
        public static void EnsureTbGuid(Configuration configuration)
        {
            if (configuration == null) throw new ArgumentNullException("configuration");
            if (string.IsNullOrWhiteSpace(configuration.TbGuid) || !Regex.IsMatch(configuration.TbGuid, "^[0-9A-F]{8}$"))
                throw new InvalidOperationException("TbGuid 不符合原客户端格式（8 位大写十六进制）：" + configuration.TbGuid);
        }
    }
}
