using System;
using System.Collections.Generic;
using System.IO;
using AutoBidShared;
using AutoBidTool.Valtato;
using Xunit;

namespace AutoBid.Tests
{
    /// <summary>The Valtato flows of AutoBidTool (010): the submit-time package preflight that re-opens the response file through the engine (005).</summary>
    [Collection("Bundles")]
    public class ValtatoToolTests
    {
        /// <summary>A product folder for the worker: the engine runtime copied to &lt;base&gt;/Valtato (the engine runs only from its own folder).</summary>
        internal static string BaseDir()
        {
            string baseDir = TestPaths.NewTempDir("bj-base");
            string source = Path.Combine(TestPaths.ProductDir, "Valtato");
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(baseDir, "Valtato", file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return baseDir;
        }

        private static ValtatoSubmitRequest Generated(string baseDir, out Dictionary<string, object> sidecar)
        {
            string response = ValtatoCliTests.Formal(ValtatoCliTests.Tender("滨江预检工程", "BJ2026-010"), TestPaths.NewTempDir("bj-out"),
                ValtatoCliTests.Environment(), "BJ_TEST_PIN", out var made);
            Assert.True(made.ExitCode == 0, made.Error);
            var key = CaStandIn.TestKey.Open();
            string publicKey = CertificateSerialIdentity.PublicKeySha256(key.SignCertB64);
            string sha = ValtatoValues.Sha256File(response);
            sidecar = new Dictionary<string, object>
            {
                { "container_checked", true }, { "signature_checked", true }, { "project_code", "BJ2026-010" }, { "project_name", "滨江预检工程" },
                { "artifact_sha256", sha }, { "response_price", "1234.56" }, { "duration", "365" }, { "certificate_serial", key.Serial },
                { "certificate_public_key_sha256", publicKey }, { "certificate_inventory_public_key_sha256s", publicKey }
            };
            ValtatoGenerationWorkflow.WriteSidecar(response, sidecar);
            new RegionalCaCredentialStore(baseDir).SavePin(RegionalCaCredentialStore.ValtatoSigningCaName, CaStandIn.TestKey.DefaultPin);
            return new ValtatoSubmitRequest { BidFile = response, ExpectedSha256 = sha, ProjectCode = "BJ2026-010", ResponsePrice = "1234.56", Duration = "365" };
        }

        private static string Refusal(string baseDir, ValtatoSubmitRequest request)
        {
            lock (ValtatoCliTests.EngineLock) return Assert.Throws<ValtatoException>(() => ValtatoRuntime.PackageValidator(baseDir, request)).Code;
        }

        [Fact]
        public void Submit_preflight_reopens_the_response_file_and_refuses_what_the_sidecar_does_not_prove()
        {
            using (CaStandIn.TgCtrlAgent.Acquire())
            {
                string baseDir = BaseDir();
                var request = Generated(baseDir, out var sidecar);

                lock (ValtatoCliTests.EngineLock) ValtatoRuntime.PackageValidator(baseDir, request);

                request.ResponsePrice = "999.00";
                Assert.Equal("BJ_PACKAGE_PREFLIGHT_FAILED", Refusal(baseDir, request));
                request.ResponsePrice = "1234.56";

                sidecar["project_name"] = "另一个工程";
                ValtatoGenerationWorkflow.WriteSidecar(request.BidFile, sidecar);
                Assert.Equal("BJ_PACKAGE_PREFLIGHT_FAILED", Refusal(baseDir, request));

                sidecar["project_name"] = "滨江预检工程";
                sidecar["signature_checked"] = false;
                ValtatoGenerationWorkflow.WriteSidecar(request.BidFile, sidecar);
                Assert.Equal("BJ_PACKAGE_PREFLIGHT_FAILED", Refusal(baseDir, request));

                string expected = request.ExpectedSha256;
                request.ExpectedSha256 = new string('0', 64);
                Assert.Equal("BJ_ARTIFACT_HASH_MISMATCH", Refusal(baseDir, request));
                request.ExpectedSha256 = expected;

                File.Delete(request.BidFile + ".autobid.json");
                Assert.Equal("BJ_PACKAGE_PREFLIGHT_FAILED", Refusal(baseDir, request));
            }
        }

        [Fact]
        public void Submit_preflight_without_the_signing_pin_is_refused()
        {
            using (CaStandIn.TgCtrlAgent.Acquire())
            {
                var request = Generated(TestPaths.NewTempDir("bj-base"), out _);

                Assert.Equal("BJ_REQUIRED_FIELD_MISSING", Refusal(TestPaths.NewTempDir("bj-base-no-pin"), request));
            }
        }
    }
}
