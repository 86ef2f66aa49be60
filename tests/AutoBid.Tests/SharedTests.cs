using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using AutoBidShared;
using Xunit;

namespace AutoBid.Tests
{
    public class SharedJobDatabaseTests
    {
        private static string Payload(string taskId, string source, string company = "C001", string endTime = null)
        {
            var p = new Dictionary<string, object> { { "task_id", taskId }, { "company_code", company }, { "source_type", source },
                { "project_code", "P-" + taskId }, { "project_name", "项目" + taskId } };
            if (endTime != null) p["end_time"] = endTime;
            return new JavaScriptSerializer().Serialize(p);
        }

        private static JobRecord Row(string dataDir, string id) => JobDatabase.ReadAll(dataDir).Single(j => j.Id == id);

        [Fact]
        public void Jobs_are_claimed_by_source_and_scheduled_jobs_wait_for_their_time()
        {
            string data = TestPaths.NewTempDir("jobs-claim");
            string later = JobDatabase.Schedule(data, "clarification_check", "澄清文件检查", Payload("11", "YHXEJY"),
                DateTime.Now.AddHours(2), "", "clar:11");
            string now = JobDatabase.Enqueue(data, "gen_pdf_bid", Payload("12", "YHXEJY"));
            string other = JobDatabase.Enqueue(data, "gen_bid", Payload("13", ""));
            Assert.True(File.Exists(Path.Combine(data, "autobid.db")));

            Assert.Null(JobDatabase.TryClaimNextForSource(data, "w1", TimeSpan.FromMinutes(5), "XSXEJY"));
            JobRecord claimed = JobDatabase.TryClaimNextForSource(data, "w1", TimeSpan.FromMinutes(5), "YHXEJY");
            Assert.Equal(now, claimed.Id);
            Assert.Null(JobDatabase.TryClaimNextForSource(data, "w1", TimeSpan.FromMinutes(5), "YHXEJY"));
            Assert.Equal("scheduled", Row(data, later).CurrentStepStatus);
            Assert.Equal(other, JobDatabase.TryClaimNextUnscoped(data, "w1", TimeSpan.FromMinutes(5)).Id);

            JobDatabase.CompleteExecution(data, now, "{\"ok\":true}", false, null);
            Assert.Equal("done", Row(data, now).CurrentStepStatus);
            JobDatabase.CompleteExecution(data, other, "{}", true, null);
            Assert.Equal(other, JobDatabase.TryClaimArtifactPersistence(data).Id);

            // The read-only projection the launcher's project grid shows.
            IList<ProjectQueueItem> projects = ProjectDatabase.Read(data);
            Assert.Equal(new[] { "11", "12", "13" }, projects.Select(p => p.TaskId).OrderBy(x => x));
            ProjectQueueItem done = projects.Single(p => p.TaskId == "12");
            Assert.Equal("项目12", done.ProjectName);
            Assert.Equal("P-12", done.TransactionCode);
            Assert.Equal("done", done.Status);

            // A second schedule with the same dedupe key moves the one row instead of adding another.
            Assert.Equal(later, JobDatabase.Schedule(data, "clarification_check", "澄清文件检查", Payload("11", "YHXEJY"),
                DateTime.Now.AddSeconds(-1), "", "clar:11"));
            Assert.Equal(later, JobDatabase.TryClaimNextForSource(data, "w1", TimeSpan.FromMinutes(5), "YHXEJY").Id);
        }

        [Fact]
        public void Expired_leases_are_retried_within_limits_but_submit_and_sign_in_are_never_replayed()
        {
            string data = TestPaths.NewTempDir("jobs-lease");
            string genPdf = JobDatabase.Enqueue(data, "gen_pdf", Payload("21", ""));
            string submit = JobDatabase.Enqueue(data, "submit_bid", Payload("22", ""));
            string signIn = JobDatabase.Enqueue(data, "sign_in", Payload("23", ""));
            for (int i = 0; i < 3; i++) JobDatabase.TryClaimNextUnscoped(data, "w1", TimeSpan.FromSeconds(-5));

            JobDatabase.RecoverExpired(data);
            JobRecord pdf = Row(data, genPdf);
            Assert.Equal("pending", pdf.CurrentStepStatus);
            Assert.Equal(1, pdf.RetryCount);
            foreach (string id in new[] { submit, signIn })
            {
                Assert.Equal("failed", Row(data, id).CurrentStepStatus);
                Assert.Equal("EXECUTION_INTERRUPTED", Row(data, id).ErrorCode);
            }

            // gen_pdf may be retried once: the second lost lease fails it.
            Assert.Equal(genPdf, JobDatabase.TryClaimNextUnscoped(data, "w2", TimeSpan.FromSeconds(-5)).Id);
            JobDatabase.RecoverExpired(data);
            Assert.Equal("failed", Row(data, genPdf).CurrentStepStatus);
        }

        [Fact]
        public void Company_operations_are_spaced_ten_minutes_apart_and_the_earlier_deadline_goes_first()
        {
            string data = TestPaths.NewTempDir("jobs-gate");
            DateTime t = DateTime.Today.AddDays(2).AddHours(10);
            string first = JobDatabase.ScheduleCompanyOperation(data, "submit_bid", "投标", Payload("41", "XSXEJY"), t, "", "").JobId;
            CompanyOperationScheduleResult second = JobDatabase.ScheduleCompanyOperation(data, "submit_bid", "投标", Payload("42", "XSXEJY"), t, "", "");
            Assert.Equal(t.AddMinutes(10), second.ScheduledAt);
            // Another company, or another region, has its own gate.
            Assert.Equal(t, JobDatabase.ScheduleCompanyOperation(data, "submit_bid", "投标", Payload("43", "XSXEJY", "C002"), t, "", "").ScheduledAt);
            Assert.Equal(t, JobDatabase.ScheduleCompanyOperation(data, "submit_bid", "投标", Payload("44", "LPXEJY"), t, "", "").ScheduledAt);

            string urgent = JobDatabase.ScheduleCompanyOperation(data, "submit_bid", "投标",
                Payload("45", "XSXEJY", "C001", t.AddMinutes(5).ToString("yyyy-MM-dd HH:mm:ss")), t, "", "").JobId;
            Assert.Equal(t, Row(data, urgent).ScheduledAt);
            Assert.Equal(t.AddMinutes(10), Row(data, first).ScheduledAt);
            Assert.Equal(t.AddMinutes(20), Row(data, second.JobId).ScheduledAt);

            Assert.True(JobDatabase.TryStartCompanyOperation(data, urgent, t).Acquired);
            Assert.False(JobDatabase.TryStartCompanyOperation(data, first, t.AddMinutes(1)).Acquired);
            Assert.Equal(t.AddMinutes(12), JobDatabase.CompleteCompanyOperation(data, urgent, t.AddMinutes(2)));
            Assert.False(JobDatabase.TryStartCompanyOperation(data, first, t.AddMinutes(11)).Acquired);
            Assert.True(JobDatabase.TryStartCompanyOperation(data, first, t.AddMinutes(12)).Acquired);

            Assert.False(JobDatabase.RequiresCompanyOperationGate("gen_pdf_bid", Payload("46", "")));
            Assert.False(JobDatabase.RequiresCompanyOperationGate("clarification_check", Payload("46", "XSXEJY")));
            Assert.True(JobDatabase.RequiresCompanyOperationGate("clarification_check", Payload("46", "LPXEJY")));
        }

        [Fact]
        public void A_failed_job_cancels_the_plan_jobs_that_depend_on_it()
        {
            string data = TestPaths.NewTempDir("jobs-plan");
            var root = new JobPlanMetadata { PlanRootId = "PLAN-1", GenerationId = "G1" };
            string gen = JobDatabase.Enqueue(data, "gen_pdf_bid", Payload("31", "BJXEJY"), root);
            string submit = JobDatabase.Schedule(data, "submit_bid", "投标", Payload("31", "BJXEJY"), DateTime.Now.AddHours(1), gen, "submit:31",
                new JobPlanMetadata { PlanRootId = "PLAN-1", GenerationId = "G1", DependsOnId = gen });
            string signIn = JobDatabase.Schedule(data, "sign_in", "签到", Payload("31", "BJXEJY"), DateTime.Now.AddHours(2), submit, "",
                new JobPlanMetadata { PlanRootId = "PLAN-1", GenerationId = "G1", DependsOnId = submit });
            string unrelated = JobDatabase.Enqueue(data, "gen_pdf_bid", Payload("32", "BJXEJY"));

            // The same planned row asked for under another plan is refused.
            Assert.Throws<JobPlanConflictException>(() => JobDatabase.Schedule(data, "submit_bid", "投标", Payload("31", "BJXEJY"),
                DateTime.Now.AddHours(1), gen, "submit:31", new JobPlanMetadata { PlanRootId = "PLAN-2", GenerationId = "G1" }));

            Assert.Equal(gen, JobDatabase.TryClaimNextForSource(data, "w1", TimeSpan.FromMinutes(5), "BJXEJY").Id);
            JobDatabase.Fail(data, gen, "{}", "BJ_GEN_FAILED", "生成失败");
            foreach (string id in new[] { submit, signIn })
            {
                Assert.Equal("cancelled", Row(data, id).CurrentStepStatus);
                Assert.Equal("PREVIOUS_TASK_FAILED", Row(data, id).ErrorCode);
            }
            Assert.NotEqual("cancelled", Row(data, unrelated).CurrentStepStatus);
        }
    }

    public class SharedStoreTests
    {
        [Fact]
        public void Regional_ca_pins_and_region_flags_survive_a_new_store_and_are_stored_protected()
        {
            string data = TestPaths.NewTempDir("ca-state");
            var store = new RegionalCaCredentialStore(data);
            store.SaveRegionSettings("bjxejy", true, new Dictionary<string, string> { { "valtato_ca", " 123456 " }, { "valtato_signing_ca", "654321" } });
            store.SaveRegionSettings("YHXEJY", false, null);

            var reopened = new RegionalCaCredentialStore(data);
            Assert.Equal("123456", reopened.LoadPin("valtato_ca"));
            Assert.True(reopened.IsConfigured("valtato_signing_ca"));
            Assert.False(reopened.IsConfigured("norravik_ca"));
            Assert.True(reopened.IsRegionEnabled("BJXEJY"));
            Assert.False(reopened.IsRegionEnabled("YHXEJY"));
            Assert.False(reopened.IsRegionEnabled("LPXEJY"));
            string stored = File.ReadAllText(Path.Combine(data, "ca.state"));
            Assert.True(LocalSecretProtector.IsProtected(stored));
            Assert.DoesNotContain("123456", stored);

            Assert.Throws<ArgumentException>(() => store.SaveRegionSettings("ZZXEJY", true, null));
            Assert.Throws<ArgumentException>(() => store.SaveRegionSettings("BJXEJY", true, new Dictionary<string, string> { { "valtato_ca", " " } }));
            File.WriteAllText(Path.Combine(data, "ca.state"), "{\"Version\":1,\"Pins\":{\"valtato_ca\":\"1\"}}");
            Assert.Throws<InvalidDataException>(() => reopened.LoadPin("valtato_ca"));
        }

        [Fact]
        public void Task_status_events_land_in_the_outbox_as_topic_and_payload()
        {
            string baseDir = TestPaths.NewTempDir("outbox");
            Assert.True(MqttTaskStatusOutbox.TryWriteTaskStatus(baseDir, "9001", "C001", "submit", "FAILED", "E1", "line1\n\"quoted\""));
            Assert.True(MqttTaskStatusOutbox.TryWriteTaskStatus(baseDir, "T-9", "C001", "bid_gen", "SUCCEEDED", "", ""));
            Assert.False(MqttTaskStatusOutbox.TryWriteTaskStatus(baseDir, "9002", "", "submit", "FAILED", "", ""));

            string[] files = Directory.GetFiles(Path.Combine(baseDir, "mqtt_status", "outbox"));
            Assert.Equal(2, files.Length);
            Assert.All(files, f => Assert.EndsWith(".json", f));
            var json = new JavaScriptSerializer();
            var envelopes = files.Select(f => (IDictionary<string, object>)json.DeserializeObject(File.ReadAllText(f))).ToList();
            var numeric = envelopes.Single(e => ((string)e["topic"]).Contains("/9001/"));
            Assert.Equal(AutoBidShared.Constants.AutoBidConstants.MqttTopics.CompanyTaskStatus("C001", "9001"), numeric["topic"]);
            var payload = (IDictionary<string, object>)json.DeserializeObject((string)numeric["payload"]);
            Assert.Equal(9001, payload["task_id"]);
            Assert.Equal("C001", payload["company_code"]);
            Assert.Equal("submit", payload["step"]);
            var result = (IDictionary<string, object>)payload["result"];
            Assert.Equal("FAILED", result["status"]);
            Assert.Equal("line1\n\"quoted\"", result["msg"]);
            var text = envelopes.Single(e => e != numeric);
            Assert.Equal("T-9", ((IDictionary<string, object>)json.DeserializeObject((string)text["payload"]))["task_id"]);
        }

        [Fact]
        public void Task_schedule_resolves_submit_and_sign_in_times_from_the_service_ini()
        {
            string baseDir = TestPaths.NewTempDir("schedule");
            string ini = Path.Combine(baseDir, "AutoBidService.ini");
            DateTime deadline = new DateTime(2027, 3, 10, 9, 30, 0);

            File.WriteAllText(ini, "[Schedule]\nSubmitDays=2\nSubmitHours=36\nSignInTime=08:15\n");
            TaskScheduleSettings settings = TaskScheduleSettings.Load(baseDir);
            Assert.Equal(new DateTime(2027, 3, 8, 12, 0, 0), settings.ResolveSubmitTime(deadline));
            Assert.True(settings.TryResolveSignInTime(deadline, out DateTime signIn));
            Assert.Equal(new DateTime(2027, 3, 10, 8, 15, 0), signIn);
            Assert.False(settings.TryResolveSignInTime(new DateTime(2027, 3, 10, 8, 0, 0), out signIn));

            File.WriteAllText(ini, "[Schedule]\nSubmitDays=2\nSignInTime=00:10\n");
            settings = TaskScheduleSettings.Load(baseDir);
            Assert.Equal(new DateTime(2027, 3, 8), settings.ResolveSubmitTime(deadline));
            Assert.Equal("00:30", TaskScheduleSettings.FormatTime(settings.SignInTimeMinutes));

            File.WriteAllText(ini, "[Schedule]\nSubmitHours=0\n");
            Assert.True(Math.Abs((TaskScheduleSettings.Load(baseDir).ResolveSubmitTime(deadline) - DateTime.Now).TotalSeconds) < 5);
            Assert.True(TaskScheduleSettings.TryParseTime("7:05", out int minutes));
            Assert.Equal(425, minutes);
            Assert.False(TaskScheduleSettings.TryParseTime("24:00", out minutes));
        }
    }
}
