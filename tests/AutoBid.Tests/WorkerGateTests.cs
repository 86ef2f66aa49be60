using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web.Script.Serialization;
using AutoBidShared;
using AutoBidWorker;
using Xunit;

namespace AutoBid.Tests
{
    /// <summary>The worker's gates (W21), driven through JobWorker.ProcessOne as the worker's lanes call it, or through the exe.</summary>
    public class WorkerGateTests
    {
        internal static string Payload(params object[] pairs)
        {
            var p = new Dictionary<string, object>();
            for (int i = 0; i + 1 < pairs.Length; i += 2) p[(string)pairs[i]] = pairs[i + 1];
            return new JavaScriptSerializer().Serialize(p);
        }

        internal static JobRecord Row(string dataDir, string id) => JobDatabase.ReadAll(dataDir).Single(j => j.Id == id);

        internal static string[] Outbox(string dataDir)
        {
            string dir = Path.Combine(dataDir, "mqtt_status", "outbox");
            // Each file is an envelope {topic, payload}; the payload is the status message the service publishes.
            return Directory.Exists(dir)
                ? Directory.GetFiles(dir).Select(f => (string)((IDictionary<string, object>)new JavaScriptSerializer().DeserializeObject(File.ReadAllText(f)))["payload"]).ToArray()
                : new string[0];
        }

        // A regional job of a region that is switched off fails without running, and the plan jobs depending on it are cancelled.
        [Fact]
        public void Region_disabled_job_fails_and_its_dependants_are_cancelled()
        {
            string data = TestPaths.NewTempDir("worker-region");
            var plan = new JobPlanMetadata { PlanRootId = "PLAN-9", GenerationId = "G1" };
            string gen = JobDatabase.Enqueue(data, "gen_pdf_bid", Payload("task_id", "901", "company_code", "C001", "source_type", "LPXEJY"), plan);
            string submit = JobDatabase.Schedule(data, "submit_bid", "submit", Payload("task_id", "901", "company_code", "C001", "source_type", "LPXEJY"),
                DateTime.Now.AddHours(1), gen, "submit:901", new JobPlanMetadata { PlanRootId = "PLAN-9", GenerationId = "G1", DependsOnId = gen });

            Assert.True(new JobWorker(data, 60, "LPXEJY", false, false).ProcessOne());

            Assert.Equal("failed", Row(data, gen).CurrentStepStatus);
            Assert.Equal("REGION_DISABLED", Row(data, gen).ErrorCode);
            Assert.Equal("cancelled", Row(data, submit).CurrentStepStatus);
            Assert.Equal("PREVIOUS_TASK_FAILED", Row(data, submit).ErrorCode);
        }

        // One company operation at a time: the second submit of the company waits until ten minutes after the first ended.
        [Fact]
        public void Second_company_operation_is_deferred_ten_minutes_after_the_first()
        {
            string data = TestPaths.NewTempDir("worker-gate");
            string first = JobDatabase.Enqueue(data, "submit_bid", Payload("task_id", "911", "company_code", "C001", "source_type", "XSXEJY"));
            string second = JobDatabase.Enqueue(data, "submit_bid", Payload("task_id", "912", "company_code", "C001", "source_type", "XSXEJY"));
            var lane = new JobWorker(data, 60, "XSXEJY", false, false);

            Assert.True(lane.ProcessOne());

            JobRecord ran = Row(data, first), waiting = Row(data, second);
            Assert.Equal("failed", ran.CurrentStepStatus);
            Assert.Equal("scheduled", waiting.CurrentStepStatus);
            Assert.True(waiting.ScheduledAt >= ran.FinishedAt.AddMinutes(10).AddSeconds(-2), waiting.ScheduledAt + " vs " + ran.FinishedAt);
            Assert.False(lane.ProcessOne());
        }

        // gen_bid is requeued three times, then fails; the fourth failure is final.
        [Fact]
        public void Failed_gen_bid_is_retried_three_times_then_fails()
        {
            string data = TestPaths.NewTempDir("worker-retry");
            string id = JobDatabase.Enqueue(data, "gen_bid", Payload("task_id", "921", "company_code", "C001"));
            var lane = new JobWorker(data, 60, null, true, true);
            for (int retry = 1; retry <= 3; retry++)
            {
                Assert.True(lane.ProcessOne());
                Assert.Equal(retry, Row(data, id).RetryCount);
                Assert.Equal("pending", Row(data, id).CurrentStepStatus);
            }
            Assert.True(lane.ProcessOne());
            Assert.Equal("failed", Row(data, id).CurrentStepStatus);
        }

        // A deferred sign-in failure is retried ten minutes later (the third attempt reports its own failure); when no retry
        // fits before the deadline the worker publishes the failure into the outbox the service publishes from.
        [Fact]
        public void Deferred_sign_in_is_retried_before_the_deadline_else_its_failure_is_published()
        {
            string data = TestPaths.NewTempDir("worker-signin");
            string end = DateTime.Now.AddDays(2).ToString("yyyy-MM-dd HH:mm:ss");
            string id = JobDatabase.Enqueue(data, "sign_in", Payload("task_id", "931", "company_code", "C001", "source_type", "YHXEJY",
                "end_time", end, "defer_failure_status", true, "signin_attempt", 2));
            var lane = new JobWorker(data, 60, "YHXEJY", false, false);

            Assert.True(lane.ProcessOne());
            JobRecord retried = Row(data, id);
            Assert.Equal("scheduled", retried.CurrentStepStatus);
            Assert.True(retried.ScheduledAt > DateTime.Now.AddMinutes(9));
            var payload = (IDictionary<string, object>)new JavaScriptSerializer().DeserializeObject(retried.PayloadJson);
            Assert.Equal(3, payload["signin_attempt"]);
            Assert.Equal(false, payload["defer_failure_status"]);
            Assert.Empty(Outbox(data));

            // No retry fits before the deadline (here of another company, whose gate is free): the failure is final and published.
            string last = JobDatabase.Enqueue(data, "sign_in", Payload("task_id", "932", "company_code", "C002", "source_type", "YHXEJY",
                "end_time", DateTime.Now.AddMinutes(5).ToString("yyyy-MM-dd HH:mm:ss"), "defer_failure_status", true, "signin_attempt", 1));
            Assert.True(lane.ProcessOne());
            Assert.Equal("failed", Row(data, last).CurrentStepStatus);
            string status = Assert.Single(Outbox(data));
            Assert.Contains("\"step\":\"signin\"", status);
            Assert.Contains("\"status\":\"FAILED\",\"code\":\"REGION_DISABLED\"", status);
        }

        // A submit whose deadline has passed is not run; its FAILED status goes to the service's outbox.
        [Fact]
        public void Submit_after_the_deadline_fails_with_its_status_in_the_service_outbox()
        {
            string data = TestPaths.NewTempDir("worker-deadline");
            string id = JobDatabase.Enqueue(data, "submit_bid", Payload("task_id", "941", "company_code", "C001", "source_type", "XSXEJY",
                "end_time", DateTime.Now.AddMinutes(-5).ToString("yyyy-MM-dd HH:mm:ss")));
            Assert.True(new JobWorker(data, 60, "XSXEJY", false, false).ProcessOne());
            Assert.Equal("DEADLINE_PASSED", Row(data, id).ErrorCode);
            string status = Assert.Single(Outbox(RuntimePaths.GetDataDirectory(data)));
            Assert.Contains("\"step\":\"submit\"", status);
            Assert.Contains("\"code\":\"DEADLINE_PASSED\"", status);
        }

        // A bid generation that outlives --gen-bid-timeout-seconds fails with TIMEOUT and the worker exits 75 to be restarted.
        [Fact]
        public void Worker_exits_75_when_a_bid_generation_outlives_its_timeout()
        {
            string data = TestPaths.NewTempDir("worker-timeout");
            new RegionalCaCredentialStore(data).SaveRegionSettings("XSXEJY", true, new Dictionary<string, string> { { "brarelia_signing_ca", "123456" } });
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                string url = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/zb.招标文件";
                string id = JobDatabase.Enqueue(data, "gen_pdf_bid", Payload("task_id", "951", "company_code", "C001", "source_type", "XSXEJY",
                    "end_time", DateTime.Now.AddDays(3).ToString("yyyy-MM-dd HH:mm:ss"), "zb-file", url));

                ExeResult run = WorkerExe.Run(data, "--stop-event \"Global\\AutoBidWorker_Stop_test\" --gen-bid-timeout-seconds 1", 60000);

                Assert.True(75 == run.ExitCode, run.ExitCode + " " + run.Error);
                Assert.Contains(Outbox(data), s => s.Contains("\"step\":\"bid_gen\"") && s.Contains("\"code\":\"TIMEOUT\""));
            }
            finally
            {
                silent.Stop();
            }
        }

        // One queue consumer per data folder (exit 3 for a second one); the worker ends when its parent process ends.
        [Fact]
        public void Second_worker_exits_3_and_the_worker_ends_with_its_parent()
        {
            string data = TestPaths.NewTempDir("worker-single");
            using (Process parent = Process.Start(new ProcessStartInfo("sleep", "6") { UseShellExecute = false }))
            {
                Process first = WorkerExe.Start(data, "--stop-event x --parent-pid " + parent.Id);
                try
                {
                    ServiceRig.WaitUntil(() => File.Exists(Path.Combine(data, "AutoBidWorker_QueueConsumer.lock")) || first.HasExited, 15000, "first worker");
                    System.Threading.Thread.Sleep(500);
                    Assert.Equal(3, WorkerExe.Run(data, "--stop-event x", 30000).ExitCode);
                    Assert.True(first.WaitForExit(30000), "the worker outlived its parent");
                    Assert.Equal(0, first.ExitCode);
                }
                finally
                {
                    ServiceRig.Kill(first);
                }
            }
        }
    }

    /// <summary>Runs out/AutoBidWorker.exe as the service does, with its data folder in AUTOBID_DATA_DIR.</summary>
    internal static class WorkerExe
    {
        public static string Path => System.IO.Path.Combine(TestPaths.ProductDir, "AutoBidWorker.exe");

        public static Process Start(string dataDir, string arguments)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = TestPaths.ProductDir
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["AUTOBID_DATA_DIR"] = dataDir;
            return Process.Start(psi);
        }

        public static ExeResult Run(string dataDir, string arguments, int timeoutMs)
        {
            using (Process p = Start(dataDir, arguments))
            {
                var stdout = p.StandardOutput.ReadToEndAsync();
                var stderr = p.StandardError.ReadToEndAsync();
                if (!p.WaitForExit(timeoutMs))
                {
                    try { p.Kill(); } catch { }
                    throw new TimeoutException("AutoBidWorker.exe " + arguments);
                }
                p.WaitForExit();
                return new ExeResult { ExitCode = p.ExitCode, Output = stdout.Result, Error = stderr.Result };
            }
        }
    }
}
