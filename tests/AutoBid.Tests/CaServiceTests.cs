using System;
using System.IO;
using System.Net;
using System.Text;
using PMSCommonApi.CA;
using PMSCommonApi.Consts;
using PMSFramework.Core.Root;
using Xunit;

namespace AutoBid.Tests
{
    /// <summary>C1: the CA bundle as a host starts it, and the adapters on the CA key stand-ins.</summary>
    public class CaServiceTests
    {
        private static ICaServiceFactory StartBundle()
        {
            var context = new FrameworkFactory().CreateFramework().GetBundleContext();
            new PMSCAService.BundleActivator().Start(context);
            return context.GetService<ICaServiceFactory>(context.GetServiceReference<ICaServiceFactory>());
        }

        [Fact]
        public void Activator_registers_a_factory_that_creates_the_adapter_for_each_token()
        {
            ICaServiceFactory factory = StartBundle();
            Assert.NotNull(factory);
            Assert.Equal("Pmca", factory.CreateCaService(ServiceToken.SvrTokenPmca).GetType().Name);
            Assert.Equal("Pmca", factory.CreateCaService(ServiceToken.SvrTokenPmcalh).GetType().Name);
            Assert.Equal("ESignCA", factory.CreateCaService("ESignCA").GetType().Name);
            Assert.Equal("GDHRCA", factory.CreateCaService(ServiceToken.SvrTokenGdhrca).GetType().Name);
            Assert.Equal("Norvitec", factory.CreateCaService(ServiceToken.SvrTokenAhca).GetType().Name);
            Assert.Equal("TIMEVALEZJCA", factory.CreateCaService(ServiceToken.SvrTokenTimevalezjca).GetType().Name);
            Assert.Equal("TIMEVALEZJMobileCA", factory.CreateCaService(ServiceToken.SvrTokenTimevalezjmobileca).GetType().Name);
            Assert.Equal("ZjhrcaiWebPort", factory.CreateCaService(ServiceToken.SvrTokenIPassCAHR).GetType().Name);
            Assert.Equal("DortazoMobileCA", factory.CreateCaService(ServiceToken.SvrTokenIPassCAHRMobile).GetType().Name);
            Assert.Null(factory.CreateCaService("CAHelper"));
            Assert.NotNull(StartBundle().CreateCaService("PMCA"));
        }

        [Fact]
        public void Pmca_encrypts_signs_and_verifies_a_session_key()
        {
            ICaService pmca = StartBundle().CreateCaService("PMCA");
            Assert.True(pmca.Init() && pmca.SelectCaCert());
            string key = Guid.NewGuid().ToString("N").ToUpperInvariant(), encrypted, decrypted, signature;
            Assert.True(pmca.EncryptString(key, out encrypted));
            Assert.NotEqual(key, encrypted);
            Assert.True(pmca.DecryptString(encrypted, out decrypted));
            Assert.Equal(key, decrypted);
            Assert.True(pmca.SignString(key, out signature));
            Assert.True(pmca.VerifyString(key, signature));
            Assert.False(pmca.VerifyString(key, signature.Substring(1) + "0"));
        }

        [Fact]
        public void ESignCA_encrypts_signs_and_verifies_through_the_local_agent()
        {
            using (CaStandIn.TgCtrlAgent.Acquire())
            {
                ICaService esign = StartBundle().CreateCaService("ESignCA");
                Assert.True(esign.Init());
                string validTo, encrypted, decrypted, signature;
                Assert.False(esign.SignString("0123456789ABCDEF", out signature));
                Assert.Equal("", signature);
                Assert.True(esign.SelectCaCert());
                Assert.NotEqual("", esign.GetCertificateName());
                Assert.NotEqual("", esign.GetCertSerialNumber());
                Assert.True(esign.GetValidPeriodTo(out validTo));
                string key = "投标文件会话密钥-" + Guid.NewGuid().ToString("N");
                Assert.True(esign.EncryptString(key, out encrypted, ""));
                Assert.True(esign.DecryptString(encrypted, out decrypted));
                Assert.Equal(key, decrypted);
                Assert.True(esign.SignString("0123456789ABCDEF", out signature));
                Assert.True(esign.VerifyString("0123456789ABCDEF", signature));
                Assert.False(esign.VerifyString("0123456789ABCDEE", signature));
            }
        }

        [Fact]
        public void ZjhrcaiWebPort_encrypts_signs_and_verifies_through_the_iweb_agent()
        {
            using (CaStandIn.TgCtrlAgent.StartIWeb(21346))
            {
                ICaService iweb = StartBundle().CreateCaService(ServiceToken.SvrTokenIPassCAHR);
                iweb.GetType().GetField("PostUrl").SetValue(null, "https://localhost:21346");
                Assert.True(iweb.Init());
                Assert.Equal(CaStandIn.TestKey.Open().Company, iweb.GetCertificateName());
                string encrypted, decrypted, signature;
                Assert.True(iweb.EncryptString("ABCDEF0123456789", out encrypted, ""));
                Assert.True(iweb.DecryptString(encrypted, out decrypted));
                Assert.Equal("ABCDEF0123456789", decrypted);
                Assert.True(iweb.SignString("ABCDEF0123456789", out signature));
                Assert.True(iweb.VerifyString("ABCDEF0123456789", signature));
                Assert.False(iweb.VerifyString("ABCDEF0123456780", signature));
            }
        }

        [Fact]
        public void Agent_refuses_a_wrong_pin()
        {
            using (CaStandIn.TgCtrlAgent.Acquire())
            {
                string serial = System.Text.RegularExpressions.Regex.Match(Post("getCertList", "{}"), "certSerial\\\\\":\\\\\"([0-9A-F]+)").Groups[1].Value;
                Assert.NotEqual("", serial);
                Assert.Contains("\"errorCode\":10040", Post("VerifyPin", "{\"certSN\":\"" + serial + "\",\"pin\":\"000000\"}"));
                Assert.Contains("\"errorCode\":0,", Post("VerifyPin", "{\"certSN\":\"" + serial + "\",\"pin\":\"" + CaStandIn.TestKey.DefaultPin + "\"}"));
            }
        }

        /// <summary>One call to the agent as its callers make it: the JSON envelope with the parameters as a JSON string.</summary>
        private static string Post(string function, string param)
        {
            string body = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(new System.Collections.Generic.Dictionary<string, object>
            {
                { "serverName", "{0DADE507-64D6-4306-956A-2ED144FF0ED1}" }, { "funcName", function }, { "param", param }
            });
            var request = (HttpWebRequest)WebRequest.Create("https://localhost:7688/TGCtrlApi");
            request.Method = "POST";
            request.ContentType = "application/json";
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            using (Stream stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        [Fact]
        public void GDHRCA_encrypts_signs_and_verifies_through_the_CaTool_control()
        {
            ICaService gdhrca = StartBundle().CreateCaService("GDHRCA");
            Assert.True(gdhrca.Init());
            Assert.Equal(CaStandIn.TestKey.Open().Serial, gdhrca.GetCertSerialNumber());
            string encrypted, decrypted, signature;
            Assert.True(gdhrca.EncryptString("ABCDEF0123456789", out encrypted));
            Assert.True(gdhrca.DecryptString(encrypted, out decrypted));
            Assert.Equal("ABCDEF0123456789", decrypted);
            Assert.True(gdhrca.SignString("ABCDEF0123456789", out signature));
            Assert.NotEqual("ABCDEF0123456789", signature);
            Assert.True(gdhrca.VerifyString("ABCDEF0123456789", signature));
            Assert.False(gdhrca.VerifyString("ABCDEF0123456780", signature));
        }

        [Fact]
        public void Mobile_CAs_verify_the_source_that_their_signing_returns()
        {
            string signature;
            ICaService timevale = StartBundle().CreateCaService(ServiceToken.SvrTokenTimevalezjmobileca);
            Assert.True(timevale.SignString("ABCDEF0123456789", out signature));
            Assert.True(timevale.VerifyString("ABCDEF0123456789", signature));
            Assert.False(timevale.VerifyString("ABCDEF0123456780", signature));

            mobileca.PublicMobileCAHelper.PublicStaticParameter.IsMobileCa = true;
            try
            {
                var dortazo = new PMSCAService.DORTAZO.Dortazo();
                Assert.True(dortazo.SignString("ABCDEF0123456789", out signature));
                Assert.True(dortazo.VerifyString("ABCDEF0123456789", signature));
                Assert.False(dortazo.VerifyString("ABCDEF0123456780", signature));
            }
            finally { mobileca.PublicMobileCAHelper.PublicStaticParameter.IsMobileCa = false; }
        }

        [Fact]
        public void Norvitec_key_refuses_to_start_without_a_verified_licence()
        {
            ICaService norvitec = StartBundle().CreateCaService(ServiceToken.SvrTokenAhca);
            Assert.False(norvitec.Init());
            Assert.Equal("证书初始化失败!", norvitec.GetLastErrorText());
        }
    }
}
