/*
 * Runs a Selsarix opening sign-in job. It checks the required payload fields and the CA pin, logs
 * in, and enters the project's opening. Only a uniquely matched project with a non-empty opening
 * URL counts as success. Success publishes a "signin" event and returns a "sign_in" result.
 */
using System;
using System.Collections.Generic;
using AutoBidTool.Selsarix;
using AutoBidShared;

namespace AutoBidWorker.Api {
    internal sealed class SelsarixOpeningJobHandler : SelsarixJobHandlerBase {
        internal SelsarixOpeningJobHandler(string baseDir) : base(baseDir) { }

        internal string Handle(IDictionary<string, object> payload, JobRecord currentJob, string dataDirectory) {
            try {
                string projectNumber = Required(SelsarixJobSupport.ProjectNumber(payload), "transaction_code");
                string companyName = Required(SelsarixJobSupport.CompanyName(payload), "company_name");
                string orgCode = Required(SelsarixJobSupport.OrgCode(payload), "unified_social_credit_code");
                string pin = Required(SelsarixJobSupport.Pin(BaseDir), "selsarix_ca.Pin");
                SelsarixOpeningResult opening;
                using (SelsarixPlatformClient platform = new SelsarixPlatformClient(BaseDir, pin)) {
                    platform.Login(companyName, orgCode);
                    opening = platform.EnterOpening(projectNumber);
                }
                // A project that did not match uniquely, or that has a blank opening URL, is
                // treated as a failure and is not published as success.
                if (!opening.Matched || String.IsNullOrWhiteSpace(opening.OpeningUrl)) throw new SelsarixException("opening", "LP_OPENING_ENTRY_UNTRUSTED", "临平开标项目未唯一定位或未返回可信入口。");
                IDictionary<string, object> result = new Dictionary<string, object> {
                    { "opening_project_found", true }, { "project_number", opening.ProjectNumber }, { "project_name", opening.ProjectName },
                    { "opening_at", opening.OpeningAt }, { "status", opening.Status }, { "opening_entered", true }, { "opening_url", opening.OpeningUrl }
                };
                Publish(payload, "signin", "SUCCEEDED", "LP_OPENING_ENTERED", "已唯一定位并进入临平开标入口。");
                // The result step is "sign_in", while the published event step is "signin". The
                // Fail calls below use the same pair.
                return SelsarixResult.Success("sign_in", payload, "LP_OPENING_ENTERED", result);
            } catch (SelsarixException ex) { return Fail("sign_in", "signin", payload, ex); }
            catch (Exception ex) { return Fail("sign_in", "signin", payload, new SelsarixException("opening", "LP_OPENING_UNKNOWN", "临平开标签到发生未处理错误。", ex)); }
        }
    }
}
