/*
 * Performs opening sign-in and pre-decryption for a Valtato project. It loads the signing PIN from
 * the regional CA credential store and reads the project, company identity and first opening
 * contact from the payload. It then binds the identity and calls SignInAndPredecrypt. On success
 * it publishes a SUCCEEDED signin status and returns sign_in success JSON. Failures are logged,
 * published as FAILED unless the payload defers failure status, and returned as failure JSON.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using AutoBidShared;
using AutoBidTool.Valtato;

namespace AutoBidWorker.Api
{
    internal sealed class ValtatoOpeningJobHandler
    {
        private readonly string _baseDir;

        internal ValtatoOpeningJobHandler(string baseDir)
        {
            _baseDir = baseDir;
        }

        internal string Handle(IDictionary<string, object> payload, JobRecord currentJob, string dataDirectory)
        {
            ValtatoLogger.Init(_baseDir);
            ValtatoLogger.Info("Mode: service sign-in. project_code=" + ValtatoJobSupport.ProjectCode(payload));
            try
            {
                // The credential store reads from the data directory derived from the base
                // directory, not from the dataDirectory argument. The PIN is loaded by its key.
                var store = new RegionalCaCredentialStore(RuntimePaths.GetDataDirectory(_baseDir));
                string pin = store.LoadPin("valtato_signing_ca");
                // Require's second argument is the label used when the value is missing.
                pin = ValtatoValues.Require(pin, "滨江 CA 签章 PIN");
                string projectCode = ValtatoValues.Require(ValtatoJobSupport.ProjectCode(payload), "projectCode");
                IValtatoPlatformClient client = ValtatoRuntime.CreatePlatformClient(_baseDir);
                // The same company name and credit code are used both for BindIdentity and for the
                // sign-in call.
                string companyName = ValtatoValues.Require(ValtatoJobSupport.CompanyName(payload), "company_name");
                string creditCode = ValtatoValues.Require(ValtatoJobSupport.CreditCode(payload), "unified_social_credit_code");
                client.BindIdentity(companyName, creditCode);
                ValtatoOpeningResult result = client.SignInAndPredecrypt(
                    projectCode,
                    companyName,
                    creditCode,
                    pin,
                    ValtatoValues.Require(ValtatoValues.String(payload, "bidfinancingId"), "bidfinancingId"),
                    ValtatoValues.Require(ValtatoJobSupport.ContactName(payload), "bid_data.personnel.bid_opening_contacts[0].name"),
                    ValtatoValues.Require(ValtatoJobSupport.ContactPhone(payload), "bid_data.personnel.bid_opening_contacts[0].phone"));
                // Success needs both SignedIn and Decrypted. DecodeSubmitted and State are only
                // logged and returned.
                if (result == null || !result.SignedIn || !result.Decrypted)
                {
                    throw new ValtatoException("opening", "BJ_SIGN_IN_FAILED", "Valtato opening sign-in or pre-decryption was not confirmed.");
                }
                ValtatoLogger.Info("Valtato sign-in and pre-decryption completed. project_code=" + projectCode + ", decode_submitted=" + result.DecodeSubmitted + ", state=" + result.State);
                ValtatoJobSupport.Publish(_baseDir, payload, "signin", "SUCCEEDED", "BJ_SIGN_IN_DECRYPTED", "滨江开标签到和预解密已完成。");
                return ValtatoJobSupport.Success("sign_in", payload, "BJ_SIGN_IN_DECRYPTED", new Dictionary<string, object>
                {
                    { "signed_in", true },
                    { "decrypted", true },
                    { "decode_submitted", result.DecodeSubmitted },
                    { "state", result.State ?? "" }
                });
            }
            catch (ValtatoException ex)
            {
                ValtatoLogger.Error("Valtato sign-in failed. stage=" + ex.Stage + ", code=" + ex.Code + ", message=" + ex.Message, ex);
                // When defer_failure_status is "1" or "true", no FAILED status is published here.
                // PersistCombinedDetection sets that key to false once a clarification has been
                // recorded.
                if (!Deferred(payload))
                {
                    ValtatoJobSupport.Publish(_baseDir, payload, "signin", "FAILED", ex.Code, ex.Message);
                }
                return ValtatoJobSupport.Failure("sign_in", payload, ex);
            }
            catch (Exception ex)
            {
                ValtatoLogger.Error("Valtato sign-in failed with unknown error.", ex);
                // Unexpected exceptions are wrapped under stage "opening" with code
                // BJ_SIGN_IN_FAILED, so publishing and the failure JSON use one shape.
                var wrapped = new ValtatoException("opening", "BJ_SIGN_IN_FAILED", ex.Message, ex);
                if (!Deferred(payload))
                {
                    ValtatoJobSupport.Publish(_baseDir, payload, "signin", "FAILED", wrapped.Code, wrapped.Message);
                }
                return ValtatoJobSupport.Failure("sign_in", payload, wrapped);
            }
        }

        /// <summary>
        /// Only "1" or a case-insensitive "true" defers the failure status; a missing key does not.
        /// </summary>
        private static bool Deferred(IDictionary<string, object> payload)
        {
            string value = ValtatoValues.String(payload, "defer_failure_status");
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
