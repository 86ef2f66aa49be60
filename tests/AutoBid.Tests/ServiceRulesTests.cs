using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using AutoBidService;
using AutoBidShared;
using Xunit;

namespace AutoBid.Tests
{
    /// <summary>The rules the service's jobs rest on, through the classes the service joins.</summary>
    [Collection("AutoBidService")]
    public class ServiceRulesTests : IDisposable
    {
        private const string Topic = "autobid/company/C1/task/ready";
        private readonly string _dir = TestPaths.NewTempDir("autobid-service-rules");

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch { }
        }

        private MqttDispatchResult Dispatch(string topic, string payload)
        {
            // As the listener does: persisted to the inbox first, then read back and dispatched.
            var inbox = new MqttIncomingMessageInbox(_dir);
            string path = inbox.Persist(new MqttApplicationMessage { Topic = topic, Payload = Encoding.UTF8.GetBytes(payload), QualityOfServiceLevel = 1 });
            MqttApplicationMessage message = inbox.Read(path);
            return new MqttTaskDispatcher(_dir, new ServiceConfig { MqttCompanyCode = "C1" }).Dispatch(message);
        }

        private List<IDictionary<string, object>> TakeStatuses()
        {
            var result = new List<IDictionary<string, object>>();
            string outbox = Path.Combine(_dir, "mqtt_status", "outbox");
            if (!Directory.Exists(outbox)) return result;
            var json = new JavaScriptSerializer();
            foreach (string file in Directory.GetFiles(outbox, "*.json").OrderBy(f => f, StringComparer.Ordinal))
            {
                var envelope = (IDictionary<string, object>)json.DeserializeObject(File.ReadAllText(file));
                var status = (IDictionary<string, object>)json.DeserializeObject((string)envelope["payload"]);
                status["topic"] = envelope["topic"];
                result.Add(status);
                File.Delete(file);
            }
            return result;
        }

        private static string Task(string taskId, string company, string extra = "")
        {
            return "{\"task_id\":\"" + taskId + "\",\"company_code\":\"" + company + "\",\"source_type\":\"XSXEJY\"," +
                "\"end_time\":\"" + DateTime.Now.AddDays(10).ToString("yyyy-MM-dd HH:mm:ss") + "\"" + extra + "}";
        }

        [Fact]
        public void DispatchRejectsWrongTopicMissingTaskIdAndForeignCompanyWithFailedStatus()
        {
            MqttDispatchResult result = Dispatch("autobid/company/C2/task/ready", Task("11", "C1"));
            Assert.Equal(MqttDispatchOutcome.TerminalRejected, result.Outcome);
            Assert.Equal("UNSUPPORTED_TOPIC", result.ErrorCode);

            result = Dispatch(Topic, "{\"company_code\":\"C1\"}");
            Assert.Equal("TASK_ID_REQUIRED", result.ErrorCode);

            result = Dispatch(Topic, Task("13", "C9"));
            Assert.Equal(MqttDispatchOutcome.TerminalRejected, result.Outcome);
            Assert.Equal("COMPANY_CODE_MISMATCH", result.ErrorCode);

            result = Dispatch(Topic, "[1,2]");
            Assert.Equal("INVALID_JSON", result.ErrorCode);

            // A status for each reject that names a task; none for the message without task_id.
            List<IDictionary<string, object>> statuses = TakeStatuses();
            Assert.Equal(new object[] { 11, 13 }, statuses.Select(s => s["task_id"]).ToArray());
            Assert.All(statuses, s => Assert.Equal("FAILED", ((IDictionary<string, object>)s["result"])["status"]));
            Assert.All(statuses, s => Assert.Equal("bid_gen", s["step"]));
            Assert.Equal("autobid/company/C1/task/13/status", statuses[1]["topic"]);
            Assert.Empty(JobDatabase.ReadAll(_dir));
        }

        [Fact]
        public void TasksOfADisabledRegionAreRejectedUntilItIsEnabledWithItsPins()
        {
            var regions = new RegionalCaSettingsManager(_dir);
            RegionalCaSettingsUpdateResult save = regions.Save("XSXEJY", true, "", "", "", "", "");
            Assert.False(save.Success);
            Assert.Contains("萧山签章锁 PIN", save.Message);

            // A PIN saved while the region stays off does not let its tasks in.
            Assert.True(regions.Save("XSXEJY", false, "123456", "", "", "", "").Success);
            MqttDispatchResult result = Dispatch(Topic, Task("21", "C1"));
            Assert.Equal("REGION_DISABLED", result.ErrorCode);

            Assert.True(regions.Save("XSXEJY", true, "", "", "", "", "").Success);
            Assert.Equal(MqttDispatchOutcome.AcceptedAndPersisted, Dispatch(Topic, Task("22", "C1")).Outcome);
            Assert.Equal(MqttDispatchOutcome.AcceptedAndPersisted, Dispatch(Topic, Task("22", "C1")).Outcome);
            Assert.Equal(MqttDispatchOutcome.AcceptedAndPersisted, Dispatch(Topic, Task("23", "C1", ",\"step\":\"signin\"")).Outcome);

            IList<JobRecord> jobs = JobDatabase.ReadAll(_dir);
            Assert.Equal(new[] { "22:gen_pdf_bid:XSXEJY", "23:sign_in:XSXEJY" },
                jobs.Select(j => j.TaskId + ":" + j.JobType + ":" + j.SourceType).OrderBy(s => s).ToArray());

            string past = "{\"task_id\":\"24\",\"company_code\":\"C1\",\"source_type\":\"XSXEJY\",\"end_time\":\"2020-01-01 10:00:00\"}";
            Assert.Equal("END_TIME_PASSED", Dispatch(Topic, past).ErrorCode);
            Assert.Equal("UNSUPPORTED_STEP", Dispatch(Topic, Task("25", "C1", ",\"step\":\"withdraw\"")).ErrorCode);
            Assert.Equal(new[] { "21:REGION_DISABLED", "24:END_TIME_PASSED", "25:UNSUPPORTED_STEP" },
                TakeStatuses().Select(s => s["task_id"] + ":" + ((IDictionary<string, object>)s["result"])["code"]).ToArray());
        }

        [Fact]
        public void ScheduleRejectsBadTimesAndSavesWhereTheWorkerReadsIt()
        {
            string ini = Path.Combine(_dir, "AutoBidService.ini");
            File.WriteAllText(ini, "[Api]\nBaseUrl=http://127.0.0.1:1\n\n[Schedule]\nSubmitHours=0\n");
            var config = ServiceConfig.Load(_dir);
            var schedule = new TaskScheduleSettingsManager(_dir, config);

            Assert.False(schedule.Set(0, 1, "8:5").Success);
            Assert.False(schedule.Set(0, 1, "24:00").Success);
            Assert.False(schedule.Set(0, 1, "00:10").Success);
            Assert.False(schedule.Set(0, 0, "08:00").Success);
            Assert.False(schedule.Set(365 * 24 + 1, 1, "08:00").Success);
            Assert.Equal(30, schedule.SignInTimeMinutes);

            Assert.True(schedule.Set(48, 3, "07:45").Success);
            TaskScheduleSettings worker = TaskScheduleSettings.Load(_dir);
            Assert.Equal(48, worker.SubmitHoursBeforeDeadline);
            Assert.Equal(3, worker.ClarificationDaysBeforeDeadline);
            Assert.Equal(7 * 60 + 45, worker.SignInTimeMinutes);
            Assert.Equal("http://127.0.0.1:1", ServiceConfig.Load(_dir).ApiBaseUrl);
        }

        [Fact]
        public void SoftLockIsSavedOnlyForTheSignedInCompanyWithAValidPeriod()
        {
            var softLock = new SoftLockSettingsManager(_dir);
            DateTime now = new DateTime(2026, 6, 1);
            Assert.False(softLock.Save("甲公司", "乙公司", "SC1", "20260101000000", "20270101000000", now).Success);
            Assert.False(softLock.Save("甲公司", "甲公司", "SC1", "20270101000000", "20260101000000", now).Success);
            Assert.False(softLock.Save("甲公司", "甲公司", "SC1", "2026-01-01", "20270101000000", now).Success);
            Assert.Null(softLock.Find("甲公司"));

            Assert.True(softLock.Save("甲公司", "甲公司", "SC1", "20260101000000", "20260301000000", now).Success);
            Assert.Equal("expired", softLock.Find("甲公司").GetState(now));
        }
    }
}
