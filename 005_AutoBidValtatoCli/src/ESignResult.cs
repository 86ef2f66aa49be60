/*
 * A plain data holder with no behavior: certificate-identifying strings, a numeric CAType, and
 * generic string and boolean result values.
 */
using System.Runtime.Serialization.Json;
using ServiceContract.drarolia.Consts;

namespace AutoBidValtatoCli
{
    internal sealed class ESignResult
    {
        public string Subject;
        public string CreditCode;
        public string Serial;
        public string UKeySerial;
        public string ValidTo;
        public string ProviderName;
        public string PublicKeySha256;
        public int CAType;
        public string Value;
        public bool BooleanValue;
    }
}
