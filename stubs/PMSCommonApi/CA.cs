/*
 * Stands in for the client framework's CA contracts (PMSCommonApi.CA): the CA service every adapter of
 * the CA bundle implements, its two extensions and the factory the bundle registers. Members are the
 * ones the adapters implement and the bundles (bid/tender data contexts) call.
 */
namespace PMSCommonApi.CA
{
    /// <summary>One CA (a key, an agent or a soft cipher): pick a certificate, encrypt, decrypt, sign, verify.</summary>
    public interface ICaService
    {
        bool Init();
        bool SelectCertificate();
        bool SelectCaCert();
        int GetCertificatesCount();
        bool EncryptString(string aSourceStr, out string encryptStr, string encCert = "");
        bool DecryptString(string aSourceStr, out string decryptStr);
        bool SignString(string aSourceStr, out string signStr);
        bool VerifyString(string aSourceStr, string signStr);
        string GetCertificateName();
        string GetCertSerialNumber();
        string GetLastErrorText();
        string GetServiceIdentifier();
        string GetAcJgdmh();
        bool GetValidPeriodFrom(out string validPeriodFrom);
        bool GetValidPeriodTo(out string validPeriodTo);
    }

    /// <summary>A CA that also hands out its certificates (Base64).</summary>
    public interface ICaService2 : ICaService
    {
        string GetSignCertSn();
        string GetSignCertPubKey();
        string GetEncCertPubKey();
    }

    /// <summary>A CA that encrypts for a given CA type and has a second initialisation.</summary>
    public interface ICaService3
    {
        bool EncryptString(string aSourceStr, out string encryptStr, string encCert = "", string catype = "");
        bool Inits();
    }

    /// <summary>The service the CA bundle registers: a CA service by its token, null for an unknown token.</summary>
    public interface ICaServiceFactory
    {
        ICaService CreateCaService(string token);
    }
}
