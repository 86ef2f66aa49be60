/*
 * Stands in for the client framework's service tokens (PMSCommonApi.Consts). A token names a CA service;
 * it is stored in a sealed file's header (JM_Class, at most 21 bytes). "PMCA", "PMCA_LH" and "ESignCA" are
 * the values the callers use; the others are named after their adapters.
 */
namespace PMSCommonApi.Consts
{
    public static class ServiceToken
    {
        public const string SvrTokenPmca = "PMCA";
        public const string SvrTokenPmcalh = "PMCA_LH";
        public const string SvrTokenESignCA = "ESignCA";
        public const string SvrTokenTimevalezjca = "TIMEVALEZJCA";
        public const string SvrTokenTimevalezjmobileca = "TIMEVALEZJMobileCA";
        public const string SvrTokenIPassCAHR = "IPassCAHR";
        public const string SvrTokenIPassCAHRMobile = "IPassCAHRMobile";
        public const string SvrTokenAhca = "AHCA";
        public const string SvrTokenGdhrca = "GDHRCA";
    }
}

namespace PMSCommonApi
{
    /// <summary>The root namespace, named by "using PMSCommonApi;".</summary>
    internal static class NamespaceMarker { }
}
