/*
 * Runs a local named-pipe control server through which a client reads and changes the service's
 * authentication state and its settings. Start creates four pipe instances and one background
 * thread per instance. Each thread waits for a connection, reads one newline-terminated JSON
 * request, runs it through Execute and writes one JSON line back, then closes that instance and
 * creates a replacement. A generation counter shared with the threads lets Stop, or a failed
 * replacement, retire the whole set, so threads started under an older generation exit instead of
 * making new pipes. Responses, errors included, are built from an authentication snapshot plus the
 * current CA, schedule and soft-lock settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using AutoBidShared;

namespace AutoBidService.Auth
{
    /// <summary>
    /// Owns the pipe instances and their worker threads; CreatePipe is called only from Start and
    /// ReplacePipe, both times while holding _sync.
    /// </summary>
    internal sealed class ServiceControlPipeServer : IDisposable
    {
        /// <summary>
        /// Clients open this name; on Windows CreatePipe adds the \\.\pipe\ prefix, and it rejects
        /// any name that holds a slash or backslash.
        /// </summary>
        public const string PipeName = "AutoBid.ServiceControl.v1";
        /// <summary>
        /// Sets both the number of worker threads and the instance limit passed to the Win32 call;
        /// ReplacePipe closes an instance before it creates the replacement, so the live count
        /// never needs a fifth slot.
        /// </summary>
        internal const int MaximumServerInstances = 4;
        /// <summary>
        /// Cap on the bytes of one request line, not counting the newline; a longer line fails with
        /// InvalidDataException.
        /// </summary>
        internal const int MaximumRequestBytes = 16 * 1024;
        /// <summary>
        /// Deadline for reading the whole request, not for each read; when it runs out the stream
        /// is closed and the worker moves on without answering.
        /// </summary>
        private const int RequestReadTimeoutMilliseconds = 10000;

        /// <summary>
        /// Win32 CreateNamedPipe flag values that match their names: duplex open mode, failure if
        /// the name already exists (first instance only), overlapped I/O for asynchronous use, and
        /// refusal of remote clients.
        /// </summary>
        private const uint PipeAccessDuplex = 0x00000003;
        private const uint FileFlagFirstPipeInstance = 0x00080000;
        private const uint FileFlagOverlapped = 0x40000000;
        private const uint PipeRejectRemoteClients = 0x00000008;

        /// <summary>
        /// Required; the optional managers below may be null, and each command that needs a missing
        /// one answers with an unsupported message instead of failing.
        /// </summary>
        private readonly AuthenticationCoordinator _coordinator;
        private readonly BrareliaCaSettingsManager _brareliaCaSettings;
        private readonly NorravikCaSettingsManager _norravikCaSettings;
        private readonly ValtatoCaSettingsManager _valtatoCaSettings;
        private readonly RegionalCaSettingsManager _regionalCaSettings;
        private readonly TaskScheduleSettingsManager _taskScheduleSettings;
        private readonly SoftLockSettingsManager _softLockSettings;
        private readonly string _dataDirectory;
        /// <summary>
        /// Serializes Start, Stop and Dispose against each other; _sync is the narrower lock over
        /// _pipes and _threads, which worker threads also touch in ReplacePipe.
        /// </summary>
        private readonly object _lifecycle = new object();
        private readonly object _sync = new object();
        private readonly List<Thread> _threads = new List<Thread>();
        private readonly List<NamedPipeServerStream> _pipes = new List<NamedPipeServerStream>();
        /// <summary>
        /// Integer flags used only through Interlocked: _running is 1 while serving, _generation
        /// goes up whenever a set of workers is started or retired, and _disposed changes to 1 once
        /// and stays there.
        /// </summary>
        private int _running;
        private int _generation;
        private int _disposed;

        /// <summary>
        /// Native layout of the Win32 SECURITY_ATTRIBUTES passed to CreateNamedPipe; Length must
        /// hold the size of the struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SecurityAttributes
        {
            public int Length;
            public IntPtr SecurityDescriptor;
            public int InheritHandle;
        }

        /// <summary>
        /// Called only on Windows; SetLastError lets CreatePipe read the failure code after it gets
        /// an invalid handle.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Microsoft.Win32.SafeHandles.SafePipeHandle CreateNamedPipe(
            string name,
            uint openMode,
            uint pipeMode,
            uint maximumInstances,
            uint outputBufferSize,
            uint inputBufferSize,
            uint defaultTimeout,
            ref SecurityAttributes securityAttributes);

        /// <summary>
        /// The convenience overloads pass null for each manager they leave out and use
        /// RuntimePaths.DefaultDataDirectory unless a directory is given; they all end in the
        /// eight-argument constructor.
        /// </summary>
        public ServiceControlPipeServer(AuthenticationCoordinator coordinator)
            : this(coordinator, null, null, null, RuntimePaths.DefaultDataDirectory)
        {
        }

        public ServiceControlPipeServer(
            AuthenticationCoordinator coordinator,
            BrareliaCaSettingsManager brareliaCaSettings)
            : this(coordinator, brareliaCaSettings, null, null, RuntimePaths.DefaultDataDirectory)
        {
        }

        public ServiceControlPipeServer(
            AuthenticationCoordinator coordinator,
            BrareliaCaSettingsManager brareliaCaSettings,
            TaskScheduleSettingsManager taskScheduleSettings)
            : this(coordinator, brareliaCaSettings, taskScheduleSettings, null,
                RuntimePaths.DefaultDataDirectory)
        {
        }

        public ServiceControlPipeServer(
            AuthenticationCoordinator coordinator,
            BrareliaCaSettingsManager brareliaCaSettings,
            TaskScheduleSettingsManager taskScheduleSettings,
            SoftLockSettingsManager softLockSettings,
            string dataDirectory)
            : this(coordinator, brareliaCaSettings, null, taskScheduleSettings, softLockSettings, dataDirectory)
        {
        }

        public ServiceControlPipeServer(
            AuthenticationCoordinator coordinator,
            BrareliaCaSettingsManager brareliaCaSettings,
            NorravikCaSettingsManager norravikCaSettings,
            TaskScheduleSettingsManager taskScheduleSettings,
            SoftLockSettingsManager softLockSettings,
            string dataDirectory)
            : this(coordinator, brareliaCaSettings, norravikCaSettings, null,
                taskScheduleSettings, softLockSettings, dataDirectory)
        {
        }

        public ServiceControlPipeServer(
            AuthenticationCoordinator coordinator,
            BrareliaCaSettingsManager brareliaCaSettings,
            NorravikCaSettingsManager norravikCaSettings,
            ValtatoCaSettingsManager valtatoCaSettings,
            TaskScheduleSettingsManager taskScheduleSettings,
            SoftLockSettingsManager softLockSettings,
            string dataDirectory)
            : this(coordinator, brareliaCaSettings, norravikCaSettings, valtatoCaSettings,
                taskScheduleSettings, softLockSettings, dataDirectory, null)
        {
        }

        public ServiceControlPipeServer(
            AuthenticationCoordinator coordinator,
            BrareliaCaSettingsManager brareliaCaSettings,
            NorravikCaSettingsManager norravikCaSettings,
            ValtatoCaSettingsManager valtatoCaSettings,
            TaskScheduleSettingsManager taskScheduleSettings,
            SoftLockSettingsManager softLockSettings,
            string dataDirectory,
            RegionalCaSettingsManager regionalCaSettings)
        {
            // Only the coordinator and the data directory are checked; GetFullPath resolves the
            // directory once, at construction, so later GetProjects reads do not depend on the
            // process's current directory at that time.
            if (coordinator == null) throw new ArgumentNullException("coordinator");
            if (string.IsNullOrWhiteSpace(dataDirectory))
                throw new ArgumentException("Data directory is required.", "dataDirectory");
            _coordinator = coordinator;
            _brareliaCaSettings = brareliaCaSettings;
            _norravikCaSettings = norravikCaSettings;
            _valtatoCaSettings = valtatoCaSettings;
            _regionalCaSettings = regionalCaSettings;
            _taskScheduleSettings = taskScheduleSettings;
            _softLockSettings = softLockSettings;
            _dataDirectory = Path.GetFullPath(dataDirectory);
        }

        public void Start()
        {
            int generation;
            // Returns at once if the server is already running; otherwise any pipes or threads
            // left by an earlier generation, such as after a replacement failure, are cleared
            // before new ones are made.
            lock (_lifecycle)
            {
                ThrowIfDisposed();
                // The compare-exchange sets _running to 1, which also turns a second concurrent
                // Start into a no-op.
                if (Interlocked.CompareExchange(ref _running, 1, 0) != 0) return;

                CloseAllPipes();
                JoinThreads();
                // Workers capture this number; a later Stop or a replacement failure raises
                // _generation, and the workers then stop looping.
                generation = Interlocked.Increment(ref _generation);

                try
                {
                    lock (_sync)
                    {
                        // Only the first instance carries the first-instance flag, so on Windows
                        // Start fails here, before any thread exists, if another process already
                        // owns the pipe name.
                        for (int i = 0; i < MaximumServerInstances; i++)
                            _pipes.Add(CreatePipe(i == 0));

                        // All threads are created before any is started, so a failure while
                        // creating pipes leaves nothing running; initialPipe is a local of each
                        // iteration, so each closure gets its own instance.
                        for (int i = 0; i < _pipes.Count; i++)
                        {
                            NamedPipeServerStream initialPipe = _pipes[i];
                            Thread thread = new Thread(() => Run(initialPipe, generation));
                            thread.IsBackground = true;
                            thread.Name = "AutoBidService.ControlPipe." + (i + 1);
                            _threads.Add(thread);
                        }
                    }

                    // If starting fails partway, the catch block below retires the threads that
                    // did start: it clears _running and closes their pipes, which ends their
                    // waits.
                    foreach (Thread thread in _threads) thread.Start();
                }
                catch
                {
                    // Rolls back a partial start: closing the pipes ends the wait of each started
                    // worker, and JoinThreads waits up to two seconds for each before the
                    // exception is rethrown.
                    Interlocked.Exchange(ref _running, 0);
                    CloseAllPipes();
                    JoinThreads();
                    throw;
                }
            }
        }

        /// <summary>
        /// Idempotent: the generation is raised only if the server was running, but pipes are
        /// closed and threads joined on every call, which also cleans up after a replacement
        /// failure has already cleared _running.
        /// </summary>
        public void Stop()
        {
            lock (_lifecycle)
            {
                if (Interlocked.Exchange(ref _running, 0) != 0)
                    Interlocked.Increment(ref _generation);
                CloseAllPipes();
                JoinThreads();
            }
        }

        /// <summary>
        /// Worker loop that serves one connection per pipe instance; it ends once the server stops,
        /// its generation is retired, or ReplacePipe returns null.
        /// </summary>
        private void Run(NamedPipeServerStream initialPipe, int generation)
        {
            NamedPipeServerStream pipe = initialPipe;
            while (pipe != null && VolatileRead(ref _running) != 0 && generation == VolatileRead(ref _generation))
            {
                try
                {
                    pipe.WaitForConnection();
                    // Stop may run during the wait; if a connection still arrived, it is dropped
                    // without a reply.
                    if (VolatileRead(ref _running) == 0) break;
                    ProcessConnection(pipe);
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
                catch (TimeoutException) { }
                catch (UnauthorizedAccessException)
                {
                    // Access failures pause for one second before the instance is replaced, so
                    // repeated failures do not spin; IO, disposal and timeout errors, including a
                    // read timeout rethrown by ProcessConnection, go straight to replacement.
                    Thread.Sleep(1000);
                }
                finally
                {
                    // Runs on every exit from the try, break included, so the used instance is
                    // always closed; an exception of a type not caught above still ends this
                    // thread after the replacement.
                    pipe = ReplacePipe(pipe, generation);
                }
            }
        }

        /// <summary>
        /// Removes and closes the finished instance, then creates a new one only while this
        /// worker's generation is still current; otherwise it returns null and the worker ends.
        /// </summary>
        private NamedPipeServerStream ReplacePipe(NamedPipeServerStream current, int generation)
        {
            Exception replacementFailure = null;
            NamedPipeServerStream replacement = null;
            lock (_sync)
            {
                // Closing before creating keeps the number of live instances within
                // MaximumServerInstances, the limit the Win32 call enforces.
                _pipes.Remove(current);
                TryClose(current);
                if (VolatileRead(ref _running) != 0 && generation == VolatileRead(ref _generation))
                {
                    try
                    {
                        replacement = CreatePipe(false);
                        _pipes.Add(replacement);
                    }
                    catch (Exception ex)
                    {
                        // A failed replacement shuts the whole server down: _running is cleared
                        // and the generation raised, so every other worker exits once its current
                        // wait ends.
                        replacementFailure = ex;
                        Interlocked.Exchange(ref _running, 0);
                        Interlocked.Increment(ref _generation);
                    }
                }
            }
            // Logging and closing happen outside _sync, since CloseAllPipes takes _sync itself;
            // closing the other instances breaks their waits, so those workers reach ReplacePipe
            // and stop.
            if (replacementFailure != null)
            {
                Logger.Error("Control pipe could not create a replacement instance.", replacementFailure);
                CloseAllPipes();
            }
            return replacement;
        }

        /// <summary>
        /// Copies and empties the list under the lock, then closes the copies outside it, so the
        /// lock is not held while streams close.
        /// </summary>
        private void CloseAllPipes()
        {
            NamedPipeServerStream[] pipes;
            lock (_sync)
            {
                pipes = _pipes.ToArray();
                _pipes.Clear();
            }
            foreach (NamedPipeServerStream pipe in pipes) TryClose(pipe);
        }

        /// <summary>
        /// Skips the calling thread, which cannot join itself, and threads never started, which
        /// Join would reject; each join waits at most two seconds, and after that the background
        /// thread is simply left running.
        /// </summary>
        private void JoinThreads()
        {
            Thread[] threads;
            lock (_sync)
            {
                threads = _threads.ToArray();
                _threads.Clear();
            }
            foreach (Thread thread in threads)
                if (thread != null && thread != Thread.CurrentThread && (thread.ThreadState & System.Threading.ThreadState.Unstarted) == 0)
                    thread.Join(2000);
        }

        /// <summary>
        /// Close errors are ignored because instances are often already closed by a read timeout or
        /// by a concurrent Stop.
        /// </summary>
        private static void TryClose(Stream stream)
        {
            if (stream == null) return;
            try { stream.Close(); } catch { }
        }

        /// <summary>
        /// Reads one request line, runs it, and writes exactly one JSON line back; a read timeout
        /// is the exception, since it is rethrown and Run drops the connection without an answer.
        /// </summary>
        private void ProcessConnection(Stream pipe)
        {
            Dictionary<string, object> response;
            try
            {
                string requestLine = ReadRequestLine(pipe);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // A literal null request deserializes to null, which Execute treats as an
                // unsupported command because GetString returns empty.
                Dictionary<string, object> request =
                    serializer.Deserialize<Dictionary<string, object>>(requestLine);
                response = Execute(request);
            }
            catch (InvalidDataException ex)
            {
                // Size and empty-request errors from ReadRequestLine keep their own message.
                response = ErrorResponse(ex.Message);
            }
            catch (ArgumentException)
            {
                // Invalid UTF-8 (the decoder's exception derives from ArgumentException) and JSON
                // that does not deserialize into an object end up here; an ArgumentException
                // thrown while a command runs gets the same message.
                response = ErrorResponse("请求 JSON 格式无效。");
            }
            catch (InvalidOperationException)
            {
                response = ErrorResponse("请求 JSON 格式无效。");
            }
            catch (TimeoutException)
            {
                throw;
            }
            catch (Exception)
            {
                // Any other failure, including one from the coordinator or a settings manager,
                // gets a generic failure message, and the status fields are still filled in.
                response = ErrorResponse("本地认证控制请求处理失败。");
            }

            JavaScriptSerializer responseSerializer = new JavaScriptSerializer();
            // The trailing newline marks the end of the reply, matching the way requests are
            // framed.
            byte[] data = Encoding.UTF8.GetBytes(responseSerializer.Serialize(response) + "\n");
            pipe.Write(data, 0, data.Length);
            pipe.Flush();
        }

        /// <summary>
        /// Dispatches on the command field; GetStatus, Login, GetProjects, SetTaskSchedule and
        /// Logout match in any case, while the three Set...Pin commands, SaveRegionalCaSettings and
        /// SaveSoftLock must match case exactly.
        /// </summary>
        private Dictionary<string, object> Execute(IDictionary<string, object> request)
        {
            string command = GetString(request, "command");
            if (string.Equals(command, "GetStatus", StringComparison.OrdinalIgnoreCase))
            {
                AuthenticationStatusSnapshot status = _coordinator.GetStatus();
                // success mirrors whether the session is Active, so a status query for a
                // logged-out session reports success as false.
                return StatusResponse(status, status.State == AuthenticationState.Active);
            }

            if (string.Equals(command, "Login", StringComparison.OrdinalIgnoreCase))
            {
                string phone = GetString(request, "phone");
                string passwordMd5 = GetString(request, "passwordMd5");
                // phone and passwordMd5 arrive trimmed, and empty when absent; the response is
                // built from the snapshot that Login returns, not from a new query.
                AuthenticationStatusSnapshot status = _coordinator.Login(phone, passwordMd5);
                return StatusResponse(status, status.State == AuthenticationState.Active);
            }

            if (string.Equals(command, "SetBrareliaCaPin", StringComparison.Ordinal))
            {
                AuthenticationStatusSnapshot status = _coordinator.GetStatus();
                // Each settings command first requires an Active session; the snapshot may be
                // null, and StatusResponse then reports it as Faulted.
                if (status == null || status.State != AuthenticationState.Active)
                {
                    Dictionary<string, object> invalid = StatusResponse(status, false);
                    invalid["message"] = "请先登录后再设置萧山签章锁 PIN。";
                    return invalid;
                }

                if (_brareliaCaSettings == null)
                {
                    Dictionary<string, object> unsupported = StatusResponse(status, false);
                    unsupported["message"] = "当前服务不支持设置萧山签章锁 PIN。";
                    return unsupported;
                }

                BrareliaCaPinUpdateResult result = _brareliaCaSettings.SetPin(GetString(request, "brareliaCaPin"));
                Dictionary<string, object> response = StatusResponse(status, result.Success);
                response["message"] = result.Message ?? "";
                // Overwrites the value that StatusResponse derived, using this manager's own flag
                // read after SetPin, even when a regional manager is present.
                response["brareliaCaConfigured"] = _brareliaCaSettings.IsConfigured;
                return response;
            }

            if (string.Equals(command, "SetNorravikCaPin", StringComparison.Ordinal))
            {
                AuthenticationStatusSnapshot status = _coordinator.GetStatus();
                // The checks live in the static helper: no login, no manager or no request each
                // give a failed result without touching the manager; the configured flag comes
                // from the norravik manager itself.
                NorravikCaPinUpdateResult result =
                    ProcessNorravikCaPinSave(_norravikCaSettings, status, request);
                Dictionary<string, object> response = StatusResponse(status, result.Success);
                response["message"] = result.Message ?? "";
                response["norravikCaConfigured"] =
                    _norravikCaSettings != null && _norravikCaSettings.IsConfigured;
                return response;
            }

            if (string.Equals(command, "SetValtatoCaPin", StringComparison.Ordinal))
            {
                AuthenticationStatusSnapshot status = _coordinator.GetStatus();
                // Same checks as for norravik, through ProcessValtatoCaPinSave; the configured
                // flag again comes from the valtato manager itself.
                ValtatoCaPinUpdateResult result =
                    ProcessValtatoCaPinSave(_valtatoCaSettings, status, request);
                Dictionary<string, object> response = StatusResponse(status, result.Success);
                response["message"] = result.Message ?? "";
                response["valtatoCaConfigured"] =
                    _valtatoCaSettings != null && _valtatoCaSettings.IsConfigured;
                return response;
            }

            if (string.Equals(command, "SaveRegionalCaSettings", StringComparison.Ordinal))
            {
                // The snapshot is taken before the save, but StatusResponse reads the CA fields
                // afterwards, so they show the settings as saved.
                AuthenticationStatusSnapshot status = _coordinator.GetStatus();
                RegionalCaSettingsUpdateResult result;
                if (status == null || status.State != AuthenticationState.Active)
                {
                    result = new RegionalCaSettingsUpdateResult
                    {
                        Success = false,
                        Message = "请先登录后再设置地区 CA 锁。"
                    };
                }
                else if (_regionalCaSettings == null)
                {
                    result = new RegionalCaSettingsUpdateResult
                    {
                        Success = false,
                        Message = "当前服务不支持地区 CA 锁设置。"
                    };
                }
                else
                {
                    // Missing request fields reach Save as empty strings, and a missing
                    // regionEnabled reaches it as false.
                    result = _regionalCaSettings.Save(
                        GetString(request, "sourceType"),
                        GetBoolean(request, "regionEnabled"),
                        GetString(request, "brareliaSigningCaPin"),
                        GetString(request, "norravikCaPin"),
                        GetString(request, "valtatoLoginCaPin"),
                        GetString(request, "valtatoSigningCaPin"),
                        GetString(request, "selsarixCaPin"));
                }

                Dictionary<string, object> response = StatusResponse(status, result.Success);
                response["message"] = result.Message ?? "";
                AppendRegionalCaStatus(response, _brareliaCaSettings, _norravikCaSettings, _valtatoCaSettings,
                    _regionalCaSettings);
                return response;
            }

            if (string.Equals(command, "SaveSoftLock", StringComparison.Ordinal))
            {
                AuthenticationStatusSnapshot status = _coordinator.GetStatus();
                // ProcessSoftLockSave passes this local time on to the manager's Save.
                SoftLockSettingsUpdateResult result =
                    ProcessSoftLockSave(_softLockSettings, status, request, DateTime.Now);
                Dictionary<string, object> response = StatusResponse(status, result.Success);
                response["message"] = result.Message ?? "";
                return response;
            }

            if (string.Equals(command, "GetProjects", StringComparison.OrdinalIgnoreCase))
            {
                AuthenticationStatusSnapshot status = _coordinator.GetStatus();
                if (status == null || status.State != AuthenticationState.Active)
                {
                    Dictionary<string, object> invalid = StatusResponse(status, false);
                    invalid["message"] = "请先登录后再读取项目信息。";
                    return invalid;
                }

                Dictionary<string, object> response = StatusResponse(status, true);
                // Project data is read from the data directory on every call and returned as
                // copies made by CreateProjectRows.
                response["projects"] = CreateProjectRows(ProjectDatabase.Read(_dataDirectory));
                return response;
            }

            if (string.Equals(command, "SetTaskSchedule", StringComparison.OrdinalIgnoreCase))
            {
                AuthenticationStatusSnapshot status = _coordinator.GetStatus();
                if (status == null || status.State != AuthenticationState.Active)
                {
                    Dictionary<string, object> invalid = StatusResponse(status, false);
                    invalid["message"] = "请先登录后再设置投标时间和签到时间。";
                    return invalid;
                }

                if (_taskScheduleSettings == null)
                {
                    Dictionary<string, object> invalid = StatusResponse(status, false);
                    invalid["message"] = "当前服务不支持设置投标时间和签到时间。";
                    return invalid;
                }

                // An absent clarificationDays keeps the current setting, but a value that is
                // present and not an integer becomes 0 through GetInt32.
                int clarificationDays = request.ContainsKey("clarificationDays")
                    ? GetInt32(request, "clarificationDays")
                    : _taskScheduleSettings.ClarificationDaysBeforeDeadline;
                int submitHours;
                // submitHours takes precedence; otherwise submitDays is converted, so 2 days gives
                // 48 hours and a missing submitDays gives 0 hours.
                if (request.ContainsKey("submitHours"))
                {
                    submitHours = GetInt32(request, "submitHours");
                }
                else
                {
                    int submitDays = GetInt32(request, "submitDays");
                    // Day counts outside 0–365 become 8761, one hour past 365 × 24 = 8760, so an
                    // out-of-range request goes on to Set out of range rather than clamped to a
                    // valid value.
                    submitHours = submitDays >= 0 && submitDays <= 365 ? submitDays * 24 : 8761;
                }
                TaskScheduleUpdateResult result = _taskScheduleSettings.Set(submitHours,
                    clarificationDays, GetString(request, "signInTime"));
                Dictionary<string, object> response = StatusResponse(status, result.Success);
                response["message"] = result.Message ?? "";
                return response;
            }

            if (string.Equals(command, "Logout", StringComparison.OrdinalIgnoreCase))
            {
                // Logout succeeds only if the session ends in AuthRequired; if the session is
                // still Active afterwards, a retry-later message replaces the snapshot's own
                // message.
                AuthenticationStatusSnapshot status = _coordinator.Logout();
                bool success = status != null && status.State == AuthenticationState.AuthRequired;
                Dictionary<string, object> response = StatusResponse(status, success);
                if (!success && status != null && status.State == AuthenticationState.Active)
                    response["message"] = "认证操作正在进行，请稍后重试注销。";
                return response;
            }

            // Unknown, empty or missing commands fall through to an error that still carries the
            // current status.
            return ErrorResponse("不支持的控制命令。");
        }

        /// <summary>
        /// Builds the shared response shape: authentication fields from the snapshot, with a null
        /// snapshot reported as Faulted and code 0, then the live CA, schedule and soft-lock
        /// fields; state and status hold the same string.
        /// </summary>
        private Dictionary<string, object> StatusResponse(AuthenticationStatusSnapshot snapshot, bool success)
        {
            Dictionary<string, object> response = new Dictionary<string, object>();
            string state = snapshot == null ? AuthenticationState.Faulted.ToString() : snapshot.State.ToString();
            response["success"] = success;
            response["state"] = state;
            response["status"] = state;
            response["message"] = snapshot == null ? "认证状态不可用。" : snapshot.Message ?? "";
            response["code"] = snapshot == null ? 0 : snapshot.Code;
            response["companyName"] = snapshot == null ? "" : snapshot.CompanyName ?? "";
            response["registerUrl"] = snapshot == null ? "" : snapshot.RegisterUrl ?? "";
            AppendRegionalCaStatus(response, _brareliaCaSettings, _norravikCaSettings, _valtatoCaSettings,
                _regionalCaSettings);
            // Without a schedule manager, fixed fallbacks are reported: 0 submit hours, 1
            // clarification day and FormatTime(30) for sign-in.
            response["submitHours"] = _taskScheduleSettings == null
                ? 0 : _taskScheduleSettings.SubmitHoursBeforeDeadline;
            response["clarificationDays"] = _taskScheduleSettings == null
                ? 1 : _taskScheduleSettings.ClarificationDaysBeforeDeadline;
            response["signInTime"] = TaskScheduleSettings.FormatTime(_taskScheduleSettings == null
                ? 30 : _taskScheduleSettings.SignInTimeMinutes);
            AppendSoftLockStatus(response, snapshot);
            return response;
        }

        /// <summary>
        /// Writes all five soft-lock keys first with empty or missing values, so every response has
        /// them; they are filled in only for an Active session with a company name whose regional
        /// settings have XSXEJY enabled.
        /// </summary>
        private void AppendSoftLockStatus(IDictionary<string, object> response,
            AuthenticationStatusSnapshot snapshot)
        {
            response["softLockConfigured"] = false;
            response["softLockCode"] = "";
            response["softLockValidFrom"] = "";
            response["softLockValidUntil"] = "";
            response["softLockState"] = "missing";
            if (_softLockSettings == null || snapshot == null ||
                snapshot.State != AuthenticationState.Active ||
                string.IsNullOrWhiteSpace(snapshot.CompanyName) ||
                _regionalCaSettings == null || !_regionalCaSettings.IsEnabled("XSXEJY"))
            {
                return;
            }
            try
            {
                // The saved entry is looked up by the session's company name; if none is found,
                // the missing defaults stay.
                SoftLockSetting setting = _softLockSettings.Find(snapshot.CompanyName);
                if (setting == null) return;
                response["softLockConfigured"] = true;
                response["softLockCode"] = setting.SoftCode ?? "";
                response["softLockValidFrom"] =
                    SoftLockSettingsStore.FormatTimestamp(setting.ValidFrom);
                response["softLockValidUntil"] =
                    SoftLockSettingsStore.FormatTimestamp(setting.ValidUntil);
                response["softLockState"] = setting.GetState(DateTime.Now);
            }
            catch (Exception ex)
            {
                // A read failure marks the state unavailable without failing the response; keys
                // set before the failure keep their values.
                response["softLockState"] = "unavailable";
                Logger.Warn("Unable to read saved soft-lock settings. " + ex.Message);
            }
        }

        /// <summary>
        /// Checks run in a fixed order (login, then manager, then request), and the first failure's
        /// message is returned without calling the manager.
        /// </summary>
        internal static SoftLockSettingsUpdateResult ProcessSoftLockSave(
            SoftLockSettingsManager manager,
            AuthenticationStatusSnapshot snapshot,
            IDictionary<string, object> request,
            DateTime now)
        {
            if (snapshot == null || snapshot.State != AuthenticationState.Active)
            {
                return new SoftLockSettingsUpdateResult
                {
                    Success = false,
                    Message = "请先登录后再保存品茗软件锁。"
                };
            }
            if (manager == null)
            {
                return new SoftLockSettingsUpdateResult
                {
                    Success = false,
                    Message = "当前服务不支持保存品茗软件锁。"
                };
            }
            if (request == null)
            {
                return new SoftLockSettingsUpdateResult
                {
                    Success = false,
                    Message = "保存品茗软件锁的请求为空。"
                };
            }
            // Both the session's company name and the request's softLockCompanyName are passed;
            // missing request fields arrive as empty strings.
            return manager.Save(snapshot.CompanyName,
                GetString(request, "softLockCompanyName"), GetString(request, "softLockCode"),
                GetString(request, "softLockValidFrom"), GetString(request, "softLockValidUntil"), now);
        }

        /// <summary>
        /// Same three checks as ProcessSoftLockSave; only norravikCaPin is read from the request.
        /// </summary>
        internal static NorravikCaPinUpdateResult ProcessNorravikCaPinSave(
            NorravikCaSettingsManager manager,
            AuthenticationStatusSnapshot snapshot,
            IDictionary<string, object> request)
        {
            if (snapshot == null || snapshot.State != AuthenticationState.Active)
            {
                return new NorravikCaPinUpdateResult
                {
                    Success = false,
                    Message = "请先登录后再设置 norravik_ca 密码。"
                };
            }
            if (manager == null)
            {
                return new NorravikCaPinUpdateResult
                {
                    Success = false,
                    Message = "当前服务不支持设置 norravik_ca 密码。"
                };
            }
            if (request == null)
            {
                return new NorravikCaPinUpdateResult
                {
                    Success = false,
                    Message = "设置 norravik_ca 密码的请求为空。"
                };
            }
            return manager.SetPin(GetString(request, "norravikCaPin"));
        }

        /// <summary>
        /// The shorter overloads pass null for the managers they lack, which leaves every enabled
        /// and regional-only key false.
        /// </summary>
        internal static void AppendRegionalCaStatus(
            IDictionary<string, object> response,
            BrareliaCaSettingsManager brareliaCaSettings,
            NorravikCaSettingsManager norravikCaSettings)
        {
            AppendRegionalCaStatus(response, brareliaCaSettings, norravikCaSettings, null);
        }

        /// <summary>
        /// Same checks as the norravik helper; only valtatoCaPin is read from the request.
        /// </summary>
        internal static ValtatoCaPinUpdateResult ProcessValtatoCaPinSave(
            ValtatoCaSettingsManager manager,
            AuthenticationStatusSnapshot snapshot,
            IDictionary<string, object> request)
        {
            if (snapshot == null || snapshot.State != AuthenticationState.Active)
            {
                return new ValtatoCaPinUpdateResult
                {
                    Success = false,
                    Message = "请先登录后再设置 valtato_ca PIN。"
                };
            }
            if (manager == null)
            {
                return new ValtatoCaPinUpdateResult
                {
                    Success = false,
                    Message = "当前服务不支持设置 valtato_ca PIN。"
                };
            }
            if (request == null)
            {
                return new ValtatoCaPinUpdateResult
                {
                    Success = false,
                    Message = "设置 valtato_ca PIN 的请求为空。"
                };
            }
            return manager.SetPin(GetString(request, "valtatoCaPin"));
        }

        internal static void AppendRegionalCaStatus(
            IDictionary<string, object> response,
            BrareliaCaSettingsManager brareliaCaSettings,
            NorravikCaSettingsManager norravikCaSettings,
            ValtatoCaSettingsManager valtatoCaSettings)
        {
            AppendRegionalCaStatus(response, brareliaCaSettings, norravikCaSettings, valtatoCaSettings, null);
        }

        /// <summary>
        /// Fills the CA keys of every response. With a regional manager, all configured flags come
        /// from its named entries; without one, the three older configured keys fall back to the
        /// individual managers and every other key is false. With a regional manager,
        /// brareliaCaConfigured and brareliaSigningCaConfigured both read the brarelia_signing_ca
        /// entry.
        /// </summary>
        internal static void AppendRegionalCaStatus(
            IDictionary<string, object> response,
            BrareliaCaSettingsManager brareliaCaSettings,
            NorravikCaSettingsManager norravikCaSettings,
            ValtatoCaSettingsManager valtatoCaSettings,
            RegionalCaSettingsManager regionalCaSettings)
        {
            if (response == null) throw new ArgumentNullException("response");
            bool brareliaEnabled = regionalCaSettings != null &&
                regionalCaSettings.IsEnabled("XSXEJY");
            bool norravikEnabled = regionalCaSettings != null &&
                regionalCaSettings.IsEnabled("YHXEJY");
            bool valtatoEnabled = regionalCaSettings != null &&
                regionalCaSettings.IsEnabled("BJXEJY");
            response["brareliaEnabled"] = brareliaEnabled;
            response["norravikEnabled"] = norravikEnabled;
            response["valtatoEnabled"] = valtatoEnabled;
            response["brareliaCaConfigured"] = regionalCaSettings == null
                ? brareliaCaSettings != null && brareliaCaSettings.IsConfigured
                : regionalCaSettings.IsConfigured("brarelia_signing_ca");
            response["norravikCaConfigured"] = regionalCaSettings == null
                ? norravikCaSettings != null && norravikCaSettings.IsConfigured
                : regionalCaSettings.IsConfigured("norravik_ca");
            response["valtatoCaConfigured"] = regionalCaSettings == null
                ? valtatoCaSettings != null && valtatoCaSettings.IsConfigured
                : regionalCaSettings.IsConfigured("valtato_ca");
            response["brareliaSigningCaConfigured"] = regionalCaSettings != null &&
                regionalCaSettings.IsConfigured("brarelia_signing_ca");
            response["valtatoLoginCaConfigured"] = regionalCaSettings != null &&
                regionalCaSettings.IsConfigured("valtato_ca");
            response["valtatoSigningCaConfigured"] = regionalCaSettings != null &&
                regionalCaSettings.IsConfigured("valtato_signing_ca");
            response["selsarixEnabled"] = regionalCaSettings != null &&
                regionalCaSettings.IsEnabled("LPXEJY");
            response["selsarixCaConfigured"] = regionalCaSettings != null &&
                regionalCaSettings.IsConfigured("selsarix_ca");
        }

        /// <summary>
        /// Error replies keep the full status shape, with success false and the given message in
        /// place of the snapshot's.
        /// </summary>
        private Dictionary<string, object> ErrorResponse(string message)
        {
            AuthenticationStatusSnapshot status = _coordinator.GetStatus();
            Dictionary<string, object> response = StatusResponse(status, false);
            response["message"] = message ?? "";
            return response;
        }

        /// <summary>
        /// Reads using the service defaults: a ten-second deadline and 16 KB.
        /// </summary>
        internal static string ReadRequestLine(Stream stream)
        {
            return ReadRequestLine(stream, RequestReadTimeoutMilliseconds, MaximumRequestBytes);
        }

        /// <summary>
        /// Reads until the first newline, end of stream or the deadline, and returns the bytes
        /// before the newline as strict UTF-8 with trailing carriage returns removed, so CRLF
        /// endings also work; bytes after the newline in the same chunk are dropped, so one
        /// connection carries one request.
        /// </summary>
        internal static string ReadRequestLine(Stream stream, int timeoutMilliseconds, int maximumBytes)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            if (timeoutMilliseconds <= 0)
                throw new ArgumentOutOfRangeException("timeoutMilliseconds");
            if (maximumBytes <= 0) throw new ArgumentOutOfRangeException("maximumBytes");

            System.Diagnostics.Stopwatch timer = System.Diagnostics.Stopwatch.StartNew();
            byte[] buffer = new byte[1024];
            using (MemoryStream stored = new MemoryStream())
            {
                int read;
                int newlineIndex;
                do
                {
                    // The remaining time shrinks across reads: with a 10000 ms deadline and 9400
                    // ms already spent, the next read waits at most 600 ms.
                    int remaining = timeoutMilliseconds - (int)timer.ElapsedMilliseconds;
                    if (remaining <= 0)
                    {
                        stream.Close();
                        throw new TimeoutException("控制请求读取超时。");
                    }

                    // BeginRead plus a bounded wait applies the deadline to each read; when the
                    // wait expires, closing the stream ends the pending read before
                    // TimeoutException is thrown.
                    IAsyncResult operation = stream.BeginRead(buffer, 0, buffer.Length, null, null);
                    System.Threading.WaitHandle pending = operation.AsyncWaitHandle;
                    try
                    {
                        if (!pending.WaitOne(remaining, false))
                        {
                            stream.Close();
                            throw new TimeoutException("控制请求读取超时。");
                        }
                        read = stream.EndRead(operation);
                    }
                    finally
                    {
                        // The wait handle is released whether the read completed or timed out.
                        pending.Close();
                    }

                    // End of stream stops reading; whatever arrived before it without a newline is
                    // still treated as the request.
                    if (read <= 0) break;
                    newlineIndex = IndexOfNewline(buffer, read);
                    int byteCount = newlineIndex < 0 ? read : newlineIndex;
                    // Only bytes before the newline count: with a 16384 limit, 16000 stored bytes
                    // plus a 1024-byte chunk without a newline makes 17024 and fails, while the
                    // same chunk with its newline at index 300 adds 300 and passes.
                    if (stored.Length + byteCount > maximumBytes)
                        throw new InvalidDataException("控制请求过大。");
                    stored.Write(buffer, 0, byteCount);
                }
                while (newlineIndex < 0);

                // A request that is only a newline, or a stream closed before any data arrived, is
                // rejected as empty.
                if (stored.Length == 0)
                    throw new InvalidDataException("控制请求为空。");
                // The throwing UTF8Encoding rejects invalid byte sequences with an exception
                // instead of substituting characters.
                return new UTF8Encoding(false, true).GetString(stored.ToArray()).TrimEnd('\r');
            }
        }

        private static int IndexOfNewline(byte[] buffer, int count)
        {
            for (int i = 0; i < count; i++)
                if (buffer[i] == (byte)'\n') return i;
            return -1;
        }

        /// <summary>
        /// Absent keys, a null dictionary and null values all read as empty; other values, JSON
        /// numbers and booleans included, are converted to text and trimmed.
        /// </summary>
        private static string GetString(IDictionary<string, object> values, string key)
        {
            object value;
            if (values == null || !values.TryGetValue(key, out value) || value == null)
                return "";
            return Convert.ToString(value).Trim();
        }

        /// <summary>
        /// Copies each non-null row into a new ProjectQueueItem that holds only the listed
        /// properties, so any other property goes out at its default; a null source gives an empty
        /// list.
        /// </summary>
        private static List<ProjectQueueItem> CreateProjectRows(IList<ProjectQueueItem> source)
        {
            List<ProjectQueueItem> result = new List<ProjectQueueItem>();
            if (source == null) return result;
            foreach (ProjectQueueItem item in source)
            {
                if (item == null) continue;
                result.Add(new ProjectQueueItem
                {
                    ProjectKey = item.ProjectKey,
                    TransactionCode = item.TransactionCode,
                    TaskId = item.TaskId,
                    ProjectName = item.ProjectName,
                    CurrentStep = item.CurrentStep,
                    Status = item.Status,
                    PlannedTask = item.PlannedTask,
                    PlannedTaskTime = item.PlannedTaskTime,
                    ResultAlert = item.ResultAlert,
                    ClarificationStatus = item.ClarificationStatus,
                    BidOpeningTime = item.BidOpeningTime,
                    UpdatedAt = item.UpdatedAt
                });
            }
            return result;
        }

        /// <summary>
        /// Anything that is not an integer string, such as "abc", 12.5 or an absent key, reads as
        /// 0.
        /// </summary>
        private static int GetInt32(IDictionary<string, object> values, string key)
        {
            int value;
            return int.TryParse(GetString(values, key), out value) ? value : 0;
        }

        /// <summary>
        /// A JSON boolean is used as is; any other value counts only if bool.TryParse reads it as
        /// true, so "True" and "true" pass and anything else, "1" included, is false.
        /// </summary>
        private static bool GetBoolean(IDictionary<string, object> values, string key)
        {
            object value;
            if (values == null || !values.TryGetValue(key, out value) || value == null)
                return false;
            if (value is bool) return (bool)value;
            bool parsed;
            return bool.TryParse(Convert.ToString(value), out parsed) && parsed;
        }

        /// <summary>
        /// Each instance gets a newly built security descriptor.
        /// </summary>
        private static NamedPipeServerStream CreatePipe(bool firstInstance)
        {
            return CreatePipe(PipeName, firstInstance, CreatePipeSecurity());
        }

        internal static NamedPipeServerStream CreatePipe(
            string pipeName,
            bool firstInstance,
            PipeSecurity security)
        {
            // The name is trimmed and must be a bare name; the \\.\pipe\ prefix is added below for
            // the Win32 call.
            pipeName = (pipeName ?? "").Trim();
            if (pipeName.Length == 0 || pipeName.IndexOf('\\') >= 0 || pipeName.IndexOf('/') >= 0)
                throw new ArgumentException("A simple pipe name is required.", "pipeName");
            if (security == null) throw new ArgumentNullException("security");
            // Mono mend: kernel32 CreateNamedPipe does not exist off Windows; the managed pipe
            // (a Unix socket under the same name) serves the launcher there.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return new NamedPipeServerStream(pipeName, PipeDirection.InOut, MaximumServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

            // The descriptor bytes are pinned so their address stays fixed for the native call;
            // finally frees the handle on every path.
            GCHandle descriptorHandle = GCHandle.Alloc(
                security.GetSecurityDescriptorBinaryForm(), GCHandleType.Pinned);
            Microsoft.Win32.SafeHandles.SafePipeHandle safeHandle = null;
            try
            {
                SecurityAttributes securityAttributes = new SecurityAttributes();
                securityAttributes.Length = Marshal.SizeOf(typeof(SecurityAttributes));
                securityAttributes.SecurityDescriptor = descriptorHandle.AddrOfPinnedObject();
                // 0 makes the pipe handle not inheritable by child processes.
                securityAttributes.InheritHandle = 0;

                // The pipe-mode argument is byte mode plus remote-client rejection; the instance
                // limit matches MaximumServerInstances, and each direction has a 4096-byte buffer.
                safeHandle = CreateNamedPipe(@"\\.\pipe\" + pipeName,
                    PipeAccessDuplex | FileFlagOverlapped |
                        (firstInstance ? FileFlagFirstPipeInstance : 0),
                    PipeRejectRemoteClients, (uint)MaximumServerInstances, 4096, 4096, 0,
                    ref securityAttributes);
                if (safeHandle == null || safeHandle.IsInvalid)
                {
                    // The error code is read before anything is disposed, so it still reflects the
                    // CreateNamedPipe call.
                    int error = Marshal.GetLastWin32Error();
                    if (safeHandle != null) safeHandle.Dispose();
                    throw new IOException(
                        "Unable to create the AutoBid control pipe instance. Win32Error=" + error,
                        new Win32Exception(error));
                }
                // The stream is created as asynchronous, matching the overlapped flag, and as not
                // yet connected; it now owns the handle, so safeHandle is cleared to keep finally
                // from disposing it.
                NamedPipeServerStream pipeStream = new NamedPipeServerStream(
                    PipeDirection.InOut, true, false, safeHandle);
                safeHandle = null;
                return pipeStream;
            }
            finally
            {
                if (safeHandle != null) safeHandle.Dispose();
                descriptorHandle.Free();
            }
        }

        /// <summary>
        /// Inherited rules are discarded, so only the rules below apply. System, Administrators and
        /// the running account get full control; everyone else (WorldSid) may connect and read or
        /// write data, attributes and permissions, but gets no rights such as CreateNewInstance or
        /// ChangePermissions.
        /// </summary>
        internal static PipeSecurity CreatePipeSecurity()
        {
            PipeSecurity security = new PipeSecurity();
            security.SetAccessRuleProtection(true, false);
            security.AddAccessRule(new PipeAccessRule(
                new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
                PipeAccessRights.FullControl, AccessControlType.Allow));
            security.AddAccessRule(new PipeAccessRule(
                new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
                PipeAccessRights.FullControl, AccessControlType.Allow));
            try
            {
                using (WindowsIdentity current = WindowsIdentity.GetCurrent())
                {
                    if (current.User != null)
                    {
                        security.AddAccessRule(new PipeAccessRule(current.User, PipeAccessRights.FullControl, AccessControlType.Allow));
                    }
                }
            }
            catch (NotImplementedException)
            {
                // Mono has no WindowsIdentity.User: the current user's entry is left out there.
            }
            security.AddAccessRule(new PipeAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                PipeAccessRights.ReadData | PipeAccessRights.WriteData |
                PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes |
                PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes |
                PipeAccessRights.ReadPermissions | PipeAccessRights.Synchronize,
                AccessControlType.Allow));
            return security;
        }

        /// <summary>
        /// CompareExchange with 0 and 0 returns the current value behind a full fence and never
        /// changes it, since it writes 0 only over 0.
        /// </summary>
        private static int VolatileRead(ref int value)
        {
            return Interlocked.CompareExchange(ref value, 0, 0);
        }

        private void ThrowIfDisposed()
        {
            if (VolatileRead(ref _disposed) != 0)
                throw new ObjectDisposedException("ServiceControlPipeServer");
        }

        /// <summary>
        /// Only the first call stops the server; later calls return at once, and any Start
        /// afterwards throws ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
            Stop();
        }
    }
}
