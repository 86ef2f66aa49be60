using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using Xunit;

namespace AutoBid.Tests
{
    /// <summary>
    /// Runs the service as its user does (mono AutoBidService.exe --console, from a copy of out/ whose
    /// AutoBidService.ini points [Api] BaseUrl at the cloud stand-in), drives it over its control pipe,
    /// and watches the real broker (mosquitto on 127.0.0.1:1883) with mosquitto_pub / mosquitto_sub.
    /// </summary>
    internal sealed class ServiceRig : IDisposable
    {
        public const string Phone = "13800000001";
        public const string PasswordMd5 = "aaa19a4599d15c22793dd9fc9cfb253a";
        public const string Company = "C10001";
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        public readonly string BaseDir;
        public readonly string DataDir;
        public readonly List<string> CloudLog = new List<string>();
        private readonly int _port;
        private Process _cloud;
        private Process _service;

        public ServiceRig(string iniExtra = "[Worker]\nEnabled=false\n", string dataDir = null)
        {
            BaseDir = TestPaths.NewTempDir("autobid-service");
            DataDir = dataDir ?? Path.Combine(BaseDir, "data");
            Run("cp", "-as \"" + TestPaths.ProductDir + "/.\" \"" + BaseDir + "/\"");
            File.Delete(Path.Combine(BaseDir, "AutoBidService.ini"));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            File.WriteAllText(Path.Combine(BaseDir, "AutoBidService.ini"),
                "[Api]\nBaseUrl=http://127.0.0.1:" + _port + "\n\n" + iniExtra);
        }

        public void StartCloud(string arguments = "")
        {
            _cloud = Start(Path.Combine(TestPaths.ProductDir, "stubs", "PlatformServer", "PlatformServer.exe"),
                "--port " + _port + " " + arguments, false);
            _cloud.OutputDataReceived += (s, e) => { if (e.Data != null) lock (CloudLog) CloudLog.Add(e.Data); };
            _cloud.BeginOutputReadLine();
            WaitUntil(() => CloudLogContains("LISTENING"), 15000, "cloud stand-in start");
        }

        public void StopCloud()
        {
            Kill(_cloud);
            _cloud = null;
        }

        public bool CloudLogContains(string text)
        {
            lock (CloudLog) return CloudLog.Exists(line => line.Contains(text));
        }

        public void StartService()
        {
            _service = Start(Path.Combine(BaseDir, "AutoBidService.exe"), "--console", true);
            // The pipe answers once the service is up; a stored session is restored before a login is taken.
            WaitUntil(() =>
            {
                IDictionary<string, object> status = TryPipe(new Dictionary<string, object> { { "command", "GetStatus" } });
                return status != null && (string)status["state"] != "Recovering" && (string)status["state"] != "LoadingMqttConfig";
            }, 20000, "control pipe");
        }

        /// <summary>Ends the console service as a user does (end of input) and waits for a clean exit.</summary>
        public void StopService()
        {
            if (_service == null) return;
            _service.StandardInput.Close();
            bool exited = _service.WaitForExit(30000);
            Kill(_service);
            _service = null;
            Assert.True(exited, "the service did not stop on end of input");
        }

        public IDictionary<string, object> Pipe(string command, params object[] pairs)
        {
            var request = new Dictionary<string, object> { { "command", command } };
            for (int i = 0; i + 1 < pairs.Length; i += 2) request[(string)pairs[i]] = pairs[i + 1];
            IDictionary<string, object> reply = TryPipe(request);
            Assert.NotNull(reply);
            return reply;
        }

        public IDictionary<string, object> Login(string phone = Phone, string passwordMd5 = PasswordMd5)
        {
            return Pipe("Login", "phone", phone, "passwordMd5", passwordMd5);
        }

        public string State()
        {
            return (string)Pipe("GetStatus")["state"];
        }

        public string ServiceLog()
        {
            string dir = Path.Combine(DataDir, "logs");
            var sb = new StringBuilder();
            if (Directory.Exists(dir))
                foreach (string file in Directory.GetFiles(dir)) sb.Append(File.ReadAllText(file));
            return sb.ToString();
        }

        private static IDictionary<string, object> TryPipe(IDictionary<string, object> request)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", "AutoBid.ServiceControl.v1", PipeDirection.InOut))
                {
                    pipe.Connect(2000);
                    byte[] data = Encoding.UTF8.GetBytes(Json.Serialize(request) + "\n");
                    pipe.Write(data, 0, data.Length);
                    pipe.Flush();
                    string line = new StreamReader(pipe, Encoding.UTF8).ReadLine();
                    return line == null ? null : Json.DeserializeObject(line) as IDictionary<string, object>;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Starts mosquitto_sub on a topic; the returned list fills with "topic payload" lines.</summary>
        public static Process Subscribe(string topic, List<string> lines)
        {
            var sub = Process.Start(new ProcessStartInfo("mosquitto_sub", "-h 127.0.0.1 -q 1 -v -t \"" + topic + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            sub.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            sub.BeginOutputReadLine();
            Thread.Sleep(700);
            return sub;
        }

        public static void Publish(string topic, string payload)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, payload, new UTF8Encoding(false));
            try
            {
                Run("mosquitto_pub", "-h 127.0.0.1 -q 1 -t \"" + topic + "\" -f \"" + file + "\"");
            }
            finally
            {
                File.Delete(file);
            }
        }

        public static bool Contains(List<string> lines, string text)
        {
            lock (lines) return lines.Exists(line => line.Contains(text));
        }

        public static void WaitUntil(Func<bool> condition, int timeoutMs, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs) throw new TimeoutException("Timed out waiting for " + what);
                Thread.Sleep(200);
            }
        }

        public static void Kill(Process process)
        {
            if (process == null) return;
            try { if (!process.HasExited) { process.Kill(); process.WaitForExit(5000); } } catch { }
            process.Dispose();
        }

        private Process Start(string exe, string arguments, bool redirectInput)
        {
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = redirectInput,
                WorkingDirectory = Path.GetDirectoryName(exe)
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["AUTOBID_DATA_DIR"] = DataDir;
            return Process.Start(psi);
        }

        private static void Run(string file, string arguments)
        {
            using (var p = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }))
            {
                Assert.True(p.WaitForExit(20000), file + " did not finish");
                Assert.Equal(0, p.ExitCode);
            }
        }

        public void Dispose()
        {
            try { StopService(); } catch { }
            Kill(_service);
            StopCloud();
            try { Directory.Delete(BaseDir, true); } catch { }
        }
    }

    [CollectionDefinition("AutoBidService", DisableParallelization = true)]
    public class AutoBidServiceCollection
    {
    }

    [Collection("AutoBidService")]
    public class ServiceJobTests
    {
        private static void Ok(IDictionary<string, object> reply)
        {
            Assert.True((bool)reply["success"], (string)reply["message"]);
        }

        private const string TaskReadyTopic = "autobid/company/" + ServiceRig.Company + "/task/ready";

        // S1 + S3: log in (409007 -> bind -> log in), MQTT config, listener online; log out stops it.
        [Fact]
        public void S1_S3_LoginBindsDeviceStartsListenerAndLogoutStopsIt()
        {
            using (var rig = new ServiceRig())
            {
                rig.StartCloud();
                rig.StartService();
                var presence = new List<string>();
                Process sub = ServiceRig.Subscribe("autobid/company/" + ServiceRig.Company + "/client/+/online", presence);
                try
                {
                    IDictionary<string, object> reply = rig.Login();
                    Assert.Equal("Active", reply["state"]);
                    Assert.Equal(true, reply["success"]);
                    Assert.Equal("测试建设有限公司", reply["companyName"]);
                    Assert.True(rig.CloudLogContains("/api/client/auth/login code=409007"));
                    Assert.True(rig.CloudLogContains("/api/client/device/bind code=200"));
                    Assert.True(rig.CloudLogContains("/api/client/mqtt/config code=200"));
                    ServiceRig.WaitUntil(() => ServiceRig.Contains(presence, "\"device_id\":\"AutoBid_" + ServiceRig.Company + "_"), 15000, "presence online message");

                    reply = rig.Pipe("Logout");
                    Assert.Equal("AuthRequired", reply["state"]);
                    Assert.Contains("Stopping=true", rig.ServiceLog());
                    Assert.Equal(false, rig.Pipe("GetProjects")["success"]);
                }
                finally
                {
                    ServiceRig.Kill(sub);
                }
            }
        }

        // S2: the session is restored at start and refreshed inside the refresh window; a refresh the
        // cloud refuses with a terminal code expires it.
        [Fact]
        public void S2_RestoreRefreshesNearExpiryAndTerminalCodeExpiresSession()
        {
            using (var rig = new ServiceRig())
            {
                rig.StartCloud("--access-token-seconds 200");
                rig.StartService();
                Assert.Equal("Active", rig.Login()["state"]);
                rig.StopService();

                rig.StartService();
                ServiceRig.WaitUntil(() => rig.State() == "Active", 20000, "restored session");
                Assert.True(rig.CloudLogContains("/api/client/auth/refresh code=200"));
                rig.StopService();

                // A new cloud stand-in knows neither the device nor the tokens.
                rig.StopCloud();
                rig.StartCloud();
                rig.StartService();
                ServiceRig.WaitUntil(() => rig.State() == "AuthRequired", 20000, "expired session");
                Assert.Equal(403005, rig.Pipe("GetStatus")["code"]);
            }
        }

        // S2: a refresh token that ran out while the service was down asks for a new login, without a refresh call.
        [Fact]
        public void S2_ExpiredRefreshTokenAtStartAsksForLogin()
        {
            using (var rig = new ServiceRig())
            {
                rig.StartCloud("--access-token-seconds 120 --refresh-token-seconds 2");
                rig.StartService();
                Assert.Equal("Active", rig.Login()["state"]);
                rig.StopService();
                Thread.Sleep(2500);

                rig.StartService();
                ServiceRig.WaitUntil(() => rig.State() == "AuthRequired", 20000, "expired session");
                Assert.Equal("登录状态已过期，请重新登录。", rig.Pipe("GetStatus")["message"]);
                Assert.False(rig.CloudLogContains("/api/client/auth/refresh"));
            }
        }

        // S6: the worker starts with the workload, is restarted when it dies, and is stopped at logout.
        [Fact]
        public void S6_WorkerStartedRestartedAndStopped()
        {
            using (var rig = new ServiceRig("[Worker]\nEnabled=true\nStopTimeoutSeconds=2\n"))
            {
                rig.StartCloud();
                rig.StartService();
                Assert.Equal("Active", rig.Login()["state"]);
                int first = WorkerPid(rig, 1);
                using (Process worker = Process.GetProcessById(first))
                {
                    worker.Kill();
                }
                int second = WorkerPid(rig, 2);
                Assert.NotEqual(first, second);
                Assert.Contains("Worker exited unexpectedly; restarting. Pid=" + first, rig.ServiceLog());

                Assert.Equal("AuthRequired", rig.Pipe("Logout")["state"]);
                ServiceRig.WaitUntil(() => !IsRunning(second), 15000, "worker stopped at logout");
            }
        }

        private static int WorkerPid(ServiceRig rig, int start)
        {
            const string marker = "Worker started. Pid=";
            int pid = 0;
            ServiceRig.WaitUntil(() =>
            {
                string[] parts = rig.ServiceLog().Split(new[] { marker }, StringSplitOptions.None);
                if (parts.Length <= start) return false;
                pid = int.Parse(parts[start].Substring(0, parts[start].IndexOf(',')));
                return true;
            }, 20000, "worker start " + start);
            Assert.True(IsRunning(pid), "worker " + pid + " is not running");
            return pid;
        }

        private static bool IsRunning(int pid)
        {
            try
            {
                using (Process p = Process.GetProcessById(pid)) return !p.HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        // S4 + S5 + S11: a task-ready message becomes a job row (seen by GetProjects); a wrong company is
        // rejected with a FAILED status on the broker; a status file dropped in the outbox is published and deleted.
        [Fact]
        public void S4_S5_S11_TaskReadyQueuedRejectPublishedOutboxDrained()
        {
            using (var rig = new ServiceRig())
            {
                rig.StartCloud();
                rig.StartService();
                Assert.Equal("Active", rig.Login()["state"]);
                Ok(rig.Pipe("SaveRegionalCaSettings", "sourceType", "XSXEJY", "regionEnabled", true,
                    "brareliaSigningCaPin", "123456"));
                var status = new List<string>();
                Process sub = ServiceRig.Subscribe("autobid/company/" + ServiceRig.Company + "/task/+/status", status);
                try
                {
                    string deadline = DateTime.Now.AddDays(30).ToString("yyyy-MM-dd HH:mm:ss");
                    ServiceRig.Publish(TaskReadyTopic, "{\"task_id\":\"5001\",\"company_code\":\"" + ServiceRig.Company +
                        "\",\"source_type\":\"XSXEJY\",\"end_time\":\"" + deadline + "\",\"project_name\":\"测试项目\",\"transaction_code\":\"ZB-5001\"}");
                    ServiceRig.Publish(TaskReadyTopic, "{\"task_id\":\"5002\",\"company_code\":\"C99999\",\"source_type\":\"XSXEJY\"}");

                    object[] projects = null;
                    ServiceRig.WaitUntil(() =>
                    {
                        projects = rig.Pipe("GetProjects")["projects"] as object[];
                        return projects != null && projects.Length > 0;
                    }, 20000, "queued project");
                    var project = (IDictionary<string, object>)projects[0];
                    Assert.Equal("5001", project["TaskId"]);
                    Assert.Equal("ZB-5001", project["TransactionCode"]);
                    Assert.Equal("gen_pdf_bid", project["CurrentStep"]);

                    ServiceRig.WaitUntil(() => ServiceRig.Contains(status, "task/5002/status"), 20000, "reject status");
                    Assert.True(ServiceRig.Contains(status, "\"status\":\"FAILED\",\"code\":\"COMPANY_CODE_MISMATCH\""));

                    Assert.True(AutoBidShared.MqttTaskStatusOutbox.TryWriteTaskStatus(rig.DataDir, "5001", ServiceRig.Company,
                        "bid_gen", "SUCCEEDED", "BID_GEN_SUCCEEDED", "ok"));
                    ServiceRig.WaitUntil(() => ServiceRig.Contains(status, "\"code\":\"BID_GEN_SUCCEEDED\""), 20000, "outbox status");
                    string outbox = Path.Combine(rig.DataDir, "mqtt_status", "outbox");
                    ServiceRig.WaitUntil(() => Directory.GetFiles(outbox).Length == 0, 10000, "outbox deleted on ack");
                }
                finally
                {
                    ServiceRig.Kill(sub);
                }
            }
        }

        // S7 - S10: the settings commands save, and GetStatus reports what was saved.
        [Fact]
        public void S7_S8_S9_S10_SettingsCommandsSaveAndStatusReportsThem()
        {
            using (var rig = new ServiceRig())
            {
                rig.StartCloud();
                rig.StartService();
                Assert.Equal(false, rig.Pipe("SetValtatoCaPin", "valtatoCaPin", "1")["success"]);
                Assert.Equal("Active", rig.Login()["state"]);

                Ok(rig.Pipe("SetBrareliaCaPin", "brareliaCaPin", "111111"));
                Ok(rig.Pipe("SetNorravikCaPin", "norravikCaPin", "222222"));
                Ok(rig.Pipe("SetValtatoCaPin", "valtatoCaPin", "333333"));
                Ok(rig.Pipe("SaveRegionalCaSettings", "sourceType", "XSXEJY", "regionEnabled", true));
                Ok(rig.Pipe("SetTaskSchedule", "submitHours", 24, "clarificationDays", 2, "signInTime", "08:15"));
                Ok(rig.Pipe("SaveSoftLock", "softLockCompanyName", "测试建设有限公司", "softLockCode", "SC-01",
                    "softLockValidFrom", "20200101000000", "softLockValidUntil", "20991231000000"));

                IDictionary<string, object> status = rig.Pipe("GetStatus");
                Assert.Equal(true, status["brareliaEnabled"]);
                Assert.Equal(true, status["brareliaCaConfigured"]);
                Assert.Equal(true, status["norravikCaConfigured"]);
                Assert.Equal(true, status["valtatoCaConfigured"]);
                Assert.Equal(false, status["valtatoSigningCaConfigured"]);
                Assert.Equal(24, status["submitHours"]);
                Assert.Equal(2, status["clarificationDays"]);
                Assert.Equal("08:15", status["signInTime"]);
                Assert.Equal("valid", status["softLockState"]);
                Assert.Equal("SC-01", status["softLockCode"]);
                Assert.Equal(8 * 60 + 15, AutoBidShared.TaskScheduleSettings.Load(rig.BaseDir).SignInTimeMinutes);
            }
        }

        // S12: legacy job folders are moved into autobid.db at start, and the folder is removed.
        [Fact]
        public void S12_LegacyJobsMigratedAtStart()
        {
            using (var rig = new ServiceRig())
            {
                string pending = Path.Combine(rig.DataDir, "jobs", "pending");
                Directory.CreateDirectory(pending);
                File.WriteAllText(Path.Combine(pending, "legacy-1.gen_pdf_bid.json"),
                    "{\"step\":\"gen_pdf_bid\",\"job_id\":\"legacy-1\",\"task_id\":\"7001\",\"source_type\":\"XSXEJY\"," +
                    "\"project_name\":\"旧项目\",\"transaction_code\":\"OLD-7001\"}");
                rig.StartCloud();
                rig.StartService();
                Assert.False(Directory.Exists(Path.Combine(rig.DataDir, "jobs")));
                Assert.Equal("Active", rig.Login()["state"]);
                var projects = (object[])rig.Pipe("GetProjects")["projects"];
                var project = (IDictionary<string, object>)Assert.Single(projects);
                Assert.Equal("7001", project["TaskId"]);
                Assert.Equal("OLD-7001", project["TransactionCode"]);
            }
        }

        // Terminal login codes: a wrong password, and a second device of a company that has one bound.
        [Fact]
        public void LoginRefusalsLeaveTheServiceSignedOut()
        {
            using (var rig = new ServiceRig())
            {
                rig.StartCloud();
                rig.StartService();
                IDictionary<string, object> reply = rig.Login(ServiceRig.Phone, "0123456789abcdef0123456789abcdef");
                Assert.Equal("AuthRequired", reply["state"]);
                Assert.Equal(401001, reply["code"]);
                Assert.Equal("Active", rig.Login()["state"]);
                rig.StopService();

                using (var second = new ServiceRig())
                {
                    // Another machine: its own data and auth folders, the same cloud.
                    File.WriteAllText(Path.Combine(second.BaseDir, "AutoBidService.ini"),
                        File.ReadAllText(Path.Combine(rig.BaseDir, "AutoBidService.ini")));
                    second.StartService();
                    reply = second.Login();
                    Assert.Equal("AuthRequired", reply["state"]);
                    Assert.Equal(403005, reply["code"]);
                }
            }
        }
    }
}
