/*
 * Runs device login, session restore, token refresh and MQTT configuration loading, and starts or
 * stops an external workload through the activate and deactivate callbacks once a usable MQTT
 * configuration is fetched. Start queues a restore on the thread pool and arms a 30-second
 * maintenance timer that re-queues the restore whenever the session is not healthy. Login and
 * Logout run synchronously on the caller's thread. Every long operation takes the
 * `_operationInProgress` flag first, so only one of them touches the shared persistent state and
 * workload at a time. The shared state is the cached persistent state, the status snapshot, and
 * the active workload flag with its config. Each status change is pushed to StatusChanged
 * subscribers.
 */
using System;
using System.Threading;
using AutoBidService.Api;
using AutoBidShared;

namespace AutoBidService.Auth
{
    sealed class AuthenticationCoordinator : IDisposable
    {
        /// <summary>
        /// Tokens that expire within this window are treated as due for refresh. An access token
        /// expiring at now+6min lets a restore activate directly, while one expiring at now+4min
        /// sends it down the refresh path.
        /// </summary>
        private static readonly TimeSpan RefreshWindow = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Used as both the first delay and the period of the maintenance timer, so the first tick
        /// comes 30 seconds after Start.
        /// </summary>
        private static readonly TimeSpan MaintenanceInterval = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Upper bound on GetMqttConfig calls per load, with no delay between calls. A terminal
        /// authentication failure ends the loop earlier.
        /// </summary>
        private const int MaximumMqttConfigAttempts = 3;

        private readonly ServiceConfig _config;
        private readonly AuthenticationStateStore _store;
        private readonly DeviceIdentityManager _identityManager;
        private readonly IAuthenticationClock _clock;
        private readonly Action<MqttRuntimeConfig> _activateWorkload;
        private readonly Action _deactivateWorkload;
        private readonly string _registerUrl;

        /// <summary>
        /// Stays null when the public constructor's API client throws. `_apiInitializationError`
        /// then holds the message, and Start and Login report Faulted instead of touching `_api`.
        /// </summary>
        private IAuthenticationApiClient _api;
        private string _apiInitializationError;
        /// <summary>
        /// Filled lazily by GetOrLoadPersistentState. The same instance is then mutated and saved
        /// by every flow, so token changes made by one operation are seen by the next.
        /// </summary>
        private AuthenticationPersistentState _persistentState;
        /// <summary>
        /// Guarded by `_sync` and replaced as a whole on each change. Readers only ever receive
        /// clones.
        /// </summary>
        private AuthenticationStatusSnapshot _status;
        /// <summary>
        /// The configuration the workload was last activated with. It is compared against newly
        /// fetched settings so an unchanged connection is not restarted.
        /// </summary>
        private MqttRuntimeConfig _mqttConfig;
        private Timer _timer;
        /// <summary>
        /// 0/1 flag acting as a non-blocking mutual exclusion among Login, Logout, restore and MQTT
        /// reload work. Holders reset it in a finally block.
        /// </summary>
        private int _operationInProgress;
        private int _started;
        private int _disposed;
        /// <summary>
        /// Set by the first MQTT authentication failure report after a reset, so the next report
        /// locks out instead of retrying. Successful login, refresh and logout reset it.
        /// </summary>
        private int _mqttAuthenticationRetryUsed;
        /// <summary>
        /// While set, the maintenance tick stops re-queuing restores, so a repeated MQTT
        /// authentication failure is not retried automatically.
        /// </summary>
        private int _mqttAuthenticationLockedOut;
        /// <summary>
        /// Set when fetching the MQTT configuration has failed for good. It also stops maintenance
        /// restores until a Login or a later successful activation clears it.
        /// </summary>
        private int _mqttConfigLockedOut;
        private bool _workloadActive;
        private readonly object _sync = new object();
        /// <summary>
        /// Serializes workload activation and deactivation against Start and Stop. Whenever both
        /// locks are held, this gate is taken before `_sync`, and `_sync` is only held for short
        /// field reads and writes.
        /// </summary>
        private readonly object _workloadLifecycleGate = new object();

        /// <summary>
        /// Builds the default collaborators itself. A failure to construct the API client is
        /// recorded rather than thrown, so the coordinator still exists and can report the fault as
        /// a status.
        /// </summary>
        public AuthenticationCoordinator(
            string baseDir,
            ServiceConfig config,
            Action<MqttRuntimeConfig> activateWorkload,
            Action deactivateWorkload)
        {
            if (config == null) throw new ArgumentNullException("config");
            _config = config;
            _activateWorkload = activateWorkload;
            _deactivateWorkload = deactivateWorkload;
            _clock = new SystemAuthenticationClock();
            _store = new AuthenticationStateStore();
            _identityManager = new DeviceIdentityManager(baseDir, config, _store);
            _registerUrl = BuildRegisterUrl(config.ApiBaseUrl);
            // Until Start runs, the status reads AuthRequired with no company name.
            _status = NewStatus(AuthenticationState.AuthRequired, "请登录。", 0, "");
            try
            {
                _api = new AuthenticationApiClient(config);
            }
            catch (AuthenticationApiException exception)
            {
                _apiInitializationError = exception.Message;
            }
        }

        /// <summary>
        /// Injection constructor. Every collaborator except the two callbacks must be non-null.
        /// Because `_api` is supplied, `_apiInitializationError` always stays null here.
        /// </summary>
        internal AuthenticationCoordinator(
            ServiceConfig config,
            IAuthenticationApiClient api,
            AuthenticationStateStore store,
            DeviceIdentityManager identityManager,
            IAuthenticationClock clock,
            Action<MqttRuntimeConfig> activateWorkload,
            Action deactivateWorkload)
        {
            if (config == null) throw new ArgumentNullException("config");
            if (api == null) throw new ArgumentNullException("api");
            if (store == null) throw new ArgumentNullException("store");
            if (identityManager == null) throw new ArgumentNullException("identityManager");
            if (clock == null) throw new ArgumentNullException("clock");
            _config = config;
            _api = api;
            _store = store;
            _identityManager = identityManager;
            _clock = clock;
            _activateWorkload = activateWorkload;
            _deactivateWorkload = deactivateWorkload;
            _registerUrl = BuildRegisterUrl(config.ApiBaseUrl);
            _status = NewStatus(AuthenticationState.AuthRequired, "请登录。", 0, "");
        }

        /// <summary>
        /// Raised synchronously on whichever thread changes the status, which may be a caller,
        /// thread-pool or timer thread, and sometimes while `_workloadLifecycleGate` is held.
        /// Exceptions from handlers are swallowed.
        /// </summary>
        public event Action<AuthenticationStatusSnapshot> StatusChanged;

        public void Start()
        {
            lock (_workloadLifecycleGate)
            {
                ThrowIfDisposed();
                // Only the first Start after construction or after a Stop proceeds. Repeated calls
                // return without creating a second timer.
                if (Interlocked.CompareExchange(ref _started, 1, 0) != 0) return;

                // `_started` stays 1 in this case but no timer or restore is created. Later Login
                // calls fail fast with the same message.
                if (!string.IsNullOrWhiteSpace(_apiInitializationError))
                {
                    SetStatus(AuthenticationState.Faulted, _apiInitializationError, 0);
                    return;
                }

                SetStatus(AuthenticationState.Recovering, "正在恢复登录状态…", 0);
                // Created inside the gate so a concurrent Stop sees either no start at all or a
                // timer it can take and dispose.
                _timer = new Timer(MaintenanceTick, null, MaintenanceInterval, MaintenanceInterval);
                // Restore runs on the thread pool, so Start returns at once with the Recovering
                // status.
                QueueExclusive(RestoreCore);
            }
        }

        public void Stop()
        {
            Timer timer = null;
            bool deactivated = true;
            lock (_workloadLifecycleGate)
            {
                // Clearing `_started` first turns queued work, polling loops and timer ticks into
                // no-ops, since each of them rechecks the flag before acting.
                bool wasStarted = Interlocked.Exchange(ref _started, 0) != 0;
                bool workloadWasActive;
                lock (_sync)
                {
                    workloadWasActive = _workloadActive;
                }

                if (wasStarted)
                {
                    timer = Interlocked.Exchange(ref _timer, null);
                }

                // The workload is torn down even when the coordinator was not started but is still
                // marked active.
                if (wasStarted || workloadWasActive)
                {
                    deactivated = DeactivateWorkloadLocked(false);
                }
            }

            // The timer is disposed outside the gate. A tick already running finds `_started` at 0
            // and returns.
            if (timer != null) timer.Dispose();
            // The deactivation failure has already set a Faulted status. It is surfaced to the
            // caller only after the timer is released.
            if (!deactivated)
            {
                throw new InvalidOperationException("Authenticated workload deactivation failed during stop.");
            }
        }

        public AuthenticationStatusSnapshot GetStatus()
        {
            lock (_sync)
            {
                return _status.Clone();
            }
        }

        /// <summary>
        /// Validates the input, then runs the whole login exchange synchronously on the caller's
        /// thread and returns the resulting status snapshot.
        /// </summary>
        public AuthenticationStatusSnapshot Login(string phone, string passwordMd5)
        {
            ThrowIfDisposed();
            if (Interlocked.CompareExchange(ref _started, 0, 0) == 0)
            {
                return SetStatus(AuthenticationState.Faulted, "认证服务尚未启动。", 0);
            }
            if (!string.IsNullOrWhiteSpace(_apiInitializationError))
            {
                return SetStatus(AuthenticationState.Faulted, _apiInitializationError, 0);
            }
            phone = (phone ?? "").Trim();
            // The digest is lowercased before validation, so uppercase hex input such as "ABC…"
            // passes IsMd5Hex.
            passwordMd5 = (passwordMd5 ?? "").Trim().ToLowerInvariant();
            if (phone.Length == 0)
            {
                return SetStatus(AuthenticationState.AuthRequired, "请输入手机号。", 0);
            }
            if (!IsMd5Hex(passwordMd5))
            {
                return SetStatus(AuthenticationState.AuthRequired, "密码摘要格式无效。", 0);
            }

            AuthenticationStatusSnapshot currentStatus = GetStatus();
            // An active session is returned untouched and no server call is made. Switching
            // accounts requires a Logout first.
            if (currentStatus.State == AuthenticationState.Active)
            {
                return currentStatus;
            }

            // When a restore or another operation holds the flag, the call returns the current
            // status without logging in and does not retry.
            if (Interlocked.CompareExchange(ref _operationInProgress, 1, 0) != 0)
            {
                return GetStatus();
            }
            try
            {
                // Clears any MQTT config lockout so maintenance ticks resume for the new session.
                ResetMqttConfigRetryState();
                return LoginCore(phone, passwordMd5);
            }
            finally
            {
                Interlocked.Exchange(ref _operationInProgress, 0);
            }
        }

        public AuthenticationStatusSnapshot Logout()
        {
            ThrowIfDisposed();
            if (Interlocked.CompareExchange(ref _started, 0, 0) == 0)
            {
                return SetStatus(AuthenticationState.Faulted, "认证服务尚未启动。", 0);
            }
            // Polls the operation flag every 25 ms for at most 5 seconds of wall-clock time, not
            // `_clock`. On timeout it returns the current status with the tokens left intact.
            DateTime waitUntil = DateTime.UtcNow.AddSeconds(5);
            while (Interlocked.CompareExchange(ref _operationInProgress, 1, 0) != 0)
            {
                if (DateTime.UtcNow >= waitUntil)
                {
                    return GetStatus();
                }
                Thread.Sleep(25);
            }
            try
            {
                // Only the tokens are cleared and saved. The device identity stays in the
                // persistent state.
                AuthenticationPersistentState state = GetOrLoadPersistentState();
                state.AccessToken = "";
                state.RefreshToken = "";
                _store.Save(state);
                Interlocked.Exchange(ref _mqttAuthenticationRetryUsed, 0);
                Interlocked.Exchange(ref _mqttAuthenticationLockedOut, 0);
                // A failed deactivation has already set Faulted, so that status is returned
                // instead of AuthRequired.
                if (!DeactivateWorkload())
                {
                    return GetStatus();
                }
                return SetStatus(AuthenticationState.AuthRequired, "已注销，请重新登录。", 0);
            }
            finally
            {
                Interlocked.Exchange(ref _operationInProgress, 0);
            }
        }

        /// <summary>
        /// On the first report since the last reset, the workload is stopped and the MQTT config is
        /// fetched again. On a later report, the coordinator locks out and goes Faulted. Both
        /// actions wait for any running operation instead of being dropped.
        /// </summary>
        public void ReportMqttAuthenticationFailure()
        {
            if (Interlocked.CompareExchange(ref _started, 0, 0) == 0)
            {
                return;
            }
            // The compare-exchange lets exactly one report since the last reset take the reload
            // path, even when several reports race.
            if (Interlocked.CompareExchange(ref _mqttAuthenticationRetryUsed, 1, 0) == 0)
            {
                QueueExclusiveWhenAvailable(delegate
                {
                    if (!DeactivateWorkload()) return;
                    ReloadMqttConfigCore();
                });
                return;
            }
            QueueExclusiveWhenAvailable(delegate
            {
                // The lockout is set before deactivation so maintenance restores stay off even if
                // deactivation fails.
                Interlocked.Exchange(ref _mqttAuthenticationLockedOut, 1);
                if (!DeactivateWorkload()) return;
                SetStatus(
                    AuthenticationState.Faulted,
                    "MQTT 认证失败，重新获取配置后仍无法连接。",
                    0);
            });
        }

        /// <summary>
        /// Deactivates the old workload, fetches company info, resolves the device identity, then
        /// logs in. A successful response with code 409007 means the device must first be bound:
        /// the response's access token is used to bind, then login is repeated. Any
        /// AuthenticationApiException from the MQTT stage is routed by the current status in the
        /// catch below.
        /// </summary>
        private AuthenticationStatusSnapshot LoginCore(string phone, string passwordMd5)
        {
            // Stops any previous workload before the network exchange, so it never keeps running
            // during a re-login.
            if (!DeactivateWorkload())
            {
                return GetStatus();
            }

            try
            {
                SetStatus(AuthenticationState.Authenticating, "正在获取公司信息…", 0);
                CompanyInfoResult info = _api.GetCompanyInfo(phone);
                AuthenticationPersistentState state = GetOrLoadPersistentState();
                DeviceIdentity identity = _identityManager.ResolveOrCreate(state, info);
                // Old tokens are wiped and saved before the login call, so a failed login leaves
                // no stale session on disk.
                state.AccessToken = "";
                state.RefreshToken = "";
                _store.Save(state);

                SetStatus(AuthenticationState.Authenticating, "正在登录…", 0);
                TokenResult token = _api.Login(identity, phone, passwordMd5);
                if (token.Success && token.Code == 409007)
                {
                    if (string.IsNullOrWhiteSpace(token.AccessToken))
                    {
                        return SetStatus(AuthenticationState.AuthRequired, "设备绑定所需的 accessToken 缺失。", token.Code);
                    }

                    SetStatus(AuthenticationState.Binding, "正在绑定当前设备…", token.Code);
                    BindResult bindResult = _api.BindDevice(identity, token.AccessToken);
                    // Binding counts only when all three hold: Success, code 200 and Bound.
                    // Otherwise the server message, or a default, is reported.
                    if (!bindResult.Success || bindResult.Code != 200 || !bindResult.Bound)
                    {
                        return SetStatus(
                            AuthenticationState.AuthRequired,
                            string.IsNullOrWhiteSpace(bindResult.Message) ? "设备绑定失败。" : bindResult.Message,
                            bindResult.Code);
                    }

                    // Saved with tokens still empty. If the second login fails, the state records
                    // a bound device but no session.
                    identity.Bound = true;
                    state.AccessToken = "";
                    state.RefreshToken = "";
                    _store.Save(state);
                    SetStatus(AuthenticationState.Authenticating, "设备绑定成功，正在完成登录…", 0);
                    token = _api.Login(identity, phone, passwordMd5);
                    if (!token.Success || token.Code != 200)
                    {
                        return SetStatus(
                            AuthenticationState.AuthRequired,
                            string.IsNullOrWhiteSpace(token.Message) ? "设备绑定后的登录失败。" : token.Message,
                            token.Code);
                    }
                }
                else if (!token.Success || token.Code != 200)
                {
                    return SetStatus(
                        AuthenticationState.AuthRequired,
                        string.IsNullOrWhiteSpace(token.Message) ? "登录失败。" : token.Message,
                        token.Code);
                }

                // Both tokens are required, since a restore needs the refresh token to renew the
                // session later.
                if (string.IsNullOrWhiteSpace(token.AccessToken) || string.IsNullOrWhiteSpace(token.RefreshToken))
                {
                    return SetStatus(AuthenticationState.AuthRequired, "登录响应缺少 accessToken 或 refreshToken。", token.Code);
                }

                // Also marks the identity bound on the direct path with no binding step, because
                // the server accepted this device.
                identity.Bound = true;
                state.AccessToken = token.AccessToken;
                state.RefreshToken = token.RefreshToken;
                _store.Save(state);
                // Counters for MQTT authentication failures start fresh for the new session.
                Interlocked.Exchange(ref _mqttAuthenticationRetryUsed, 0);
                Interlocked.Exchange(ref _mqttAuthenticationLockedOut, 0);
                LoadMqttConfigAndActivate(state);
                return GetStatus();
            }
            catch (AuthenticationApiException exception)
            {
                // A LoadingMqttConfig status means the tokens were obtained and only the config
                // fetch or workload start failed, so HandleMqttConfigFailure decides the outcome.
                AuthenticationState currentState = GetStatus().State;
                if (currentState == AuthenticationState.LoadingMqttConfig)
                {
                    return HandleMqttConfigFailure(_persistentState, exception);
                }
                // Other API failures report AuthRequired, or Faulted when the status was already
                // Faulted.
                AuthenticationState failureState = currentState == AuthenticationState.LoadingMqttConfig
                    || currentState == AuthenticationState.Faulted
                    ? AuthenticationState.Faulted
                    : AuthenticationState.AuthRequired;
                if (currentState == AuthenticationState.LoadingMqttConfig
                    && !DeactivateWorkload())
                {
                    return GetStatus();
                }
                return SetStatus(failureState, exception.Message, exception.Code);
            }
            catch (System.IO.InvalidDataException)
            {
                // An InvalidDataException is treated as corrupted local authentication state and
                // cannot be fixed by logging in again.
                return SetStatus(AuthenticationState.Faulted, "本机认证状态已损坏，请联系管理员处理。", 0);
            }
            catch (Exception)
            {
                // Any other exception becomes a generic Faulted status. The exception itself is
                // not logged here.
                return SetStatus(AuthenticationState.Faulted, "登录流程发生内部错误。", 0);
            }
        }

        /// <summary>
        /// Decides from the saved tokens how to resume. An unbound or incomplete identity needs a
        /// login. With a bound identity, an access token valid beyond the refresh window activates
        /// directly. Otherwise a valid refresh token triggers a refresh, and if the refresh token
        /// is also invalid the tokens are cleared and the status becomes AuthRequired.
        /// </summary>
        private void RestoreCore()
        {
            try
            {
                // Rechecked here because the method also runs from ReloadMqttConfigCore and from
                // timer-queued work.
                if (Interlocked.CompareExchange(ref _started, 0, 0) == 0)
                {
                    return;
                }
                SetStatus(AuthenticationState.Recovering, "正在恢复登录状态…", 0);
                AuthenticationPersistentState state = GetOrLoadPersistentState();
                if (state.Identity == null || !state.Identity.IsComplete() || !state.Identity.Bound)
                {
                    if (!DeactivateWorkload())
                    {
                        return;
                    }
                    SetStatus(AuthenticationState.AuthRequired, "请登录。", 0);
                    return;
                }

                // The hardware hash is refreshed before any token is used.
                _identityManager.RefreshCurrentHardwareHash(state);
                DateTime now = _clock.UtcNow;
                DateTime accessExpiry;
                bool accessValid = TryGetValidExpiration(state.AccessToken, now, out accessExpiry);
                DateTime refreshExpiry;
                bool refreshValid = TryGetValidExpiration(state.RefreshToken, now, out refreshExpiry);

                if (accessValid && accessExpiry > now.Add(RefreshWindow))
                {
                    LoadMqttConfigAndActivate(state);
                    return;
                }

                // An access token still valid but inside the window does not help here. For
                // example, access expiring in 3 minutes with an expired refresh token still ends
                // the session.
                if (!refreshValid)
                {
                    state.AccessToken = "";
                    state.RefreshToken = "";
                    _store.Save(state);
                    if (!DeactivateWorkload())
                    {
                        return;
                    }
                    SetStatus(AuthenticationState.AuthRequired, "登录状态已过期，请重新登录。", 0);
                    return;
                }

                // This inner handler knows `accessValid`, so a failed refresh can fall back to the
                // existing access token.
                try
                {
                    RefreshAndActivate(state);
                }
                catch (AuthenticationApiException exception)
                {
                    // This status means the refresh succeeded and only the config load or
                    // activation failed.
                    if (GetStatus().State == AuthenticationState.LoadingMqttConfig)
                    {
                        HandleMqttConfigFailure(state, exception);
                        return;
                    }
                    if (exception.IsTerminalAuthenticationFailure)
                    {
                        ExpireSession(state, exception.Message, exception.Code);
                        return;
                    }
                    // On a transient refresh failure, the still-valid access token keeps the
                    // workload running. Because its expiry stays inside the window, later
                    // maintenance ticks retry the refresh.
                    if (exception.IsTransient && accessValid)
                    {
                        LoadMqttConfigAndActivate(state);
                        // Replaces the "登录成功" status set by activation with a retry notice, but
                        // only if the workload really came up.
                        SetActiveStatusIfStarted("登录状态刷新暂时失败，将自动重试。", exception.Code);
                        return;
                    }
                    if (!DeactivateWorkload())
                    {
                        return;
                    }
                    // Transient errors map to Unavailable, which maintenance ticks keep retrying.
                    // Other errors map to Faulted.
                    SetStatus(
                        exception.IsTransient ? AuthenticationState.Unavailable : AuthenticationState.Faulted,
                        BuildRestoreFailureMessage(exception),
                        exception.Code);
                }
            }
            catch (System.IO.InvalidDataException)
            {
                if (!DeactivateWorkload())
                {
                    return;
                }
                SetStatus(AuthenticationState.Faulted, "本机认证状态已损坏，请联系管理员处理。", 0);
            }
            catch (AuthenticationApiException exception)
            {
                // Also catches failures from direct activation and from the transient fallback
                // above. Those paths have no local state variable, so `_persistentState` is used
                // instead.
                if (GetStatus().State == AuthenticationState.LoadingMqttConfig)
                {
                    HandleMqttConfigFailure(_persistentState, exception);
                    return;
                }
                if (exception.IsTerminalAuthenticationFailure && _persistentState != null)
                {
                    ExpireSession(_persistentState, exception.Message, exception.Code);
                    return;
                }
                if (!DeactivateWorkload()) return;
                SetStatus(
                    exception.IsTransient ? AuthenticationState.Unavailable : AuthenticationState.Faulted,
                    BuildRestoreFailureMessage(exception),
                    exception.Code);
            }
            catch (Exception)
            {
                if (!DeactivateWorkload()) return;
                SetStatus(AuthenticationState.Faulted, "恢复登录状态时发生内部错误。", 0);
            }
        }

        /// <summary>
        /// Saves both returned tokens before loading the config, so a later MQTT failure still
        /// keeps the renewed session on disk. Retry counters reset because the session is new.
        /// </summary>
        private void RefreshAndActivate(AuthenticationPersistentState state)
        {
            SetStatus(AuthenticationState.Recovering, "正在刷新登录状态…", 0);
            TokenResult token = _api.Refresh(state.Identity, state.RefreshToken);
            state.AccessToken = token.AccessToken;
            state.RefreshToken = token.RefreshToken;
            _store.Save(state);
            Interlocked.Exchange(ref _mqttAuthenticationRetryUsed, 0);
            Interlocked.Exchange(ref _mqttAuthenticationLockedOut, 0);
            LoadMqttConfigAndActivate(state);
        }

        /// <summary>
        /// Returns only the generic text when the exception is null, has code 500002, or has a
        /// blank or placeholder message (compared after trimming). Otherwise the trimmed server
        /// message is appended as the reason.
        /// </summary>
        private static string BuildRestoreFailureMessage(AuthenticationApiException exception)
        {
            if (exception == null
                || exception.Code == 500002
                || string.IsNullOrWhiteSpace(exception.Message)
                || string.Equals(exception.Message.Trim(), "未知错误", StringComparison.OrdinalIgnoreCase))
            {
                return "自动恢复登录失败，请重新登录。";
            }

            return "自动恢复登录失败，请重新登录。原因：" + exception.Message.Trim();
        }

        /// <summary>
        /// Refetches the MQTT config using the current access token. When the identity is unbound
        /// or the token is no longer valid, it falls back to a full restore.
        /// </summary>
        private void ReloadMqttConfigCore()
        {
            try
            {
                AuthenticationPersistentState state = GetOrLoadPersistentState();
                DateTime accessExpiry;
                if (state.Identity == null || !state.Identity.Bound
                    || !TryGetValidExpiration(state.AccessToken, _clock.UtcNow, out accessExpiry))
                {
                    // Runs inline, still under the operation flag already held by the queued
                    // delegate.
                    RestoreCore();
                    return;
                }
                LoadMqttConfigAndActivate(state);
            }
            catch (AuthenticationApiException exception)
            {
                if (GetStatus().State == AuthenticationState.LoadingMqttConfig)
                {
                    HandleMqttConfigFailure(_persistentState, exception);
                    return;
                }
                if (exception.IsTerminalAuthenticationFailure && _persistentState != null)
                {
                    ExpireSession(_persistentState, exception.Message, exception.Code);
                    return;
                }
                if (!DeactivateWorkload()) return;
                SetStatus(AuthenticationState.Faulted, exception.Message, exception.Code);
            }
            catch (Exception)
            {
                if (!DeactivateWorkload()) return;
                SetStatus(AuthenticationState.Faulted, "重新加载 MQTT 配置失败。", 0);
            }
        }

        /// <summary>
        /// Fetches the MQTT config with up to three attempts, then, under the lifecycle gate,
        /// activates the workload when needed and records it as Active. Every failure surfaces as
        /// AuthenticationApiException while the status reads LoadingMqttConfig, and callers rely on
        /// that pairing.
        /// </summary>
        private void LoadMqttConfigAndActivate(AuthenticationPersistentState state)
        {
            if (state == null || state.Identity == null || string.IsNullOrWhiteSpace(state.AccessToken))
            {
                throw new AuthenticationApiException("有效登录状态不完整。", 0, false);
            }

            // Must be set before any fetch, because catch blocks use this status to tell MQTT
            // failures apart from token failures.
            SetStatus(AuthenticationState.LoadingMqttConfig, "正在加载 MQTT 配置…", 0);
            MqttRuntimeConfig config = null;
            for (int attempt = 1; attempt <= MaximumMqttConfigAttempts; attempt++)
            {
                try
                {
                    config = _api.GetMqttConfig(state.Identity, state.AccessToken);
                    break;
                }
                catch (AuthenticationApiException exception)
                {
                    // Only non-terminal failures before the last attempt are logged and retried.
                    // For example, failures on attempts 1 and 2 followed by success on attempt 3
                    // proceed normally.
                    if (exception.IsTerminalAuthenticationFailure
                        || attempt >= MaximumMqttConfigAttempts)
                    {
                        throw;
                    }
                    Logger.Warn("MQTT configuration request failed. Attempt="
                        + attempt + "/" + MaximumMqttConfigAttempts
                        + ", Code=" + exception.Code);
                }
            }
            // Holding the gate keeps Stop from running between the started check and activation.
            lock (_workloadLifecycleGate)
            {
                if (Interlocked.CompareExchange(ref _started, 0, 0) == 0)
                {
                    // A Stop during the fetch ends here silently, leaving the status at
                    // LoadingMqttConfig.
                    return;
                }
                bool needsActivation;
                lock (_sync)
                {
                    // An already running workload with identical connection settings is not
                    // restarted. Only the stored config and the status are updated.
                    needsActivation = !_workloadActive || _mqttConfig == null
                        || !_mqttConfig.HasSameConnectionSettings(config);
                }
                if (needsActivation && _activateWorkload != null)
                {
                    try
                    {
                        _activateWorkload(config);
                    }
                    catch (Exception exception)
                    {
                        // Marked active before the forced rollback. If the rollback also fails,
                        // the flag stays set so a later Stop or deactivation tries again.
                        lock (_sync)
                        {
                            _mqttConfig = config;
                            _workloadActive = true;
                        }
                        // Wrapped so the callers' AuthenticationApiException handlers, which see
                        // the LoadingMqttConfig status, treat it as an MQTT failure.
                        throw new AuthenticationApiException(
                            DeactivateWorkloadLocked(true)
                                ? "启动认证工作负载失败。"
                                : "启动认证工作负载失败，且回滚停用失败。",
                            0,
                            false,
                            exception);
                    }
                }

                lock (_sync)
                {
                    _mqttConfig = config;
                    _workloadActive = true;
                }
                // A successful activation clears any MQTT config lockout.
                ResetMqttConfigRetryState();
                SetStatus(AuthenticationState.Active, "登录成功。", 200);
            }
        }

        /// <summary>
        /// Tokens are cleared and saved even if the following deactivation fails. In that case the
        /// Faulted status from deactivation remains.
        /// </summary>
        private void ExpireSession(AuthenticationPersistentState state, string message, int code)
        {
            state.AccessToken = "";
            state.RefreshToken = "";
            _store.Save(state);
            if (!DeactivateWorkload())
            {
                return;
            }
            SetStatus(
                AuthenticationState.AuthRequired,
                string.IsNullOrWhiteSpace(message) ? "登录状态已失效，请重新登录。" : message,
                code);
        }

        /// <summary>
        /// A terminal authentication failure expires the session. Any other failure stops the
        /// workload and asks for a login. In both cases the lockout keeps maintenance ticks from
        /// retrying until a Login or a later successful activation.
        /// </summary>
        private AuthenticationStatusSnapshot HandleMqttConfigFailure(
            AuthenticationPersistentState state,
            AuthenticationApiException exception)
        {
            if (exception != null && exception.IsTerminalAuthenticationFailure && state != null)
            {
                Interlocked.Exchange(ref _mqttConfigLockedOut, 1);
                ExpireSession(state, exception.Message, exception.Code);
                return GetStatus();
            }
            // If deactivation fails here, the lockout is not set and the Faulted status is
            // returned.
            if (!DeactivateWorkload())
            {
                return GetStatus();
            }
            Interlocked.Exchange(ref _mqttConfigLockedOut, 1);
            return SetStatus(
                AuthenticationState.AuthRequired,
                exception == null || string.IsNullOrWhiteSpace(exception.Message)
                    ? "获取 MQTT 配置失败。"
                    : exception.Message,
                exception == null ? 0 : exception.Code);
        }

        private void ResetMqttConfigRetryState()
        {
            Interlocked.Exchange(ref _mqttConfigLockedOut, 0);
        }

        /// <summary>
        /// The store is read outside `_sync` so file I/O never holds the lock. If two threads race,
        /// the first assignment wins and both get the same instance. A null result from Load
        /// becomes a fresh empty state.
        /// </summary>
        private AuthenticationPersistentState GetOrLoadPersistentState()
        {
            lock (_sync)
            {
                if (_persistentState != null)
                {
                    return _persistentState;
                }
            }

            AuthenticationPersistentState loaded = _store.Load() ?? new AuthenticationPersistentState();
            lock (_sync)
            {
                if (_persistentState == null)
                {
                    _persistentState = loaded;
                }
                return _persistentState;
            }
        }

        /// <summary>
        /// Runs on a timer thread and queues a restore only when nothing else is running, no
        /// lockout is set, a bound identity with some token exists, and the session is neither
        /// healthy and Active nor in the middle of a login. For example, an Unavailable status is
        /// retried every 30 seconds, and an Active session whose token expires in 4 minutes is
        /// refreshed.
        /// </summary>
        private void MaintenanceTick(object ignored)
        {
            if (Interlocked.CompareExchange(ref _started, 0, 0) == 0
                || Interlocked.CompareExchange(ref _operationInProgress, 0, 0) != 0)
            {
                return;
            }
            if (Interlocked.CompareExchange(ref _mqttAuthenticationLockedOut, 0, 0) != 0)
            {
                return;
            }
            if (Interlocked.CompareExchange(ref _mqttConfigLockedOut, 0, 0) != 0)
            {
                return;
            }

            AuthenticationPersistentState state;
            AuthenticationState currentState;
            lock (_sync)
            {
                // Reads the cached state without loading it, so ticks do nothing until a restore
                // or login has loaded it.
                state = _persistentState;
                currentState = _status.State;
            }
            if (state == null || state.Identity == null || !state.Identity.Bound
                || (string.IsNullOrWhiteSpace(state.AccessToken) && string.IsNullOrWhiteSpace(state.RefreshToken)))
            {
                return;
            }

            DateTime accessExpiry;
            bool accessValid = TryGetValidExpiration(state.AccessToken, _clock.UtcNow, out accessExpiry);
            if (currentState == AuthenticationState.Active && accessValid
                && accessExpiry > _clock.UtcNow.Add(RefreshWindow))
            {
                return;
            }
            // These statuses are set during a login or activation in progress, and a restore now
            // could interrupt it.
            if (currentState == AuthenticationState.Authenticating
                || currentState == AuthenticationState.Binding
                || currentState == AuthenticationState.LoadingMqttConfig)
            {
                return;
            }

            QueueExclusive(RestoreCore);
        }

        /// <summary>
        /// The action is silently dropped when another operation holds the flag at the moment the
        /// pool thread runs.
        /// </summary>
        private void QueueExclusive(Action action)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                if (Interlocked.CompareExchange(ref _operationInProgress, 1, 0) != 0)
                {
                    return;
                }
                try
                {
                    if (Interlocked.CompareExchange(ref _started, 0, 0) != 0)
                    {
                        action();
                    }
                }
                finally
                {
                    Interlocked.Exchange(ref _operationInProgress, 0);
                }
            });
        }

        /// <summary>
        /// Polls every 100 ms until the flag can be taken. If the coordinator is stopped meanwhile,
        /// the action is abandoned.
        /// </summary>
        private void QueueExclusiveWhenAvailable(Action action)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                while (Interlocked.CompareExchange(ref _started, 0, 0) != 0)
                {
                    if (Interlocked.CompareExchange(ref _operationInProgress, 1, 0) == 0)
                    {
                        try
                        {
                            if (Interlocked.CompareExchange(ref _started, 0, 0) != 0)
                            {
                                action();
                            }
                        }
                        finally
                        {
                            Interlocked.Exchange(ref _operationInProgress, 0);
                        }
                        return;
                    }
                    Thread.Sleep(100);
                }
            });
        }

        private bool DeactivateWorkload()
        {
            lock (_workloadLifecycleGate)
            {
                return DeactivateWorkloadLocked(false);
            }
        }

        /// <summary>
        /// The caller must hold `_workloadLifecycleGate`. With `force`, the callback runs even when
        /// nothing is marked active. The result is false only when the callback throws, after
        /// Faulted is set, and the active flag then stays set so a later call retries.
        /// </summary>
        private bool DeactivateWorkloadLocked(bool force)
        {
            bool shouldDeactivate;
            lock (_sync)
            {
                shouldDeactivate = force || _workloadActive;
            }
            if (!shouldDeactivate)
            {
                return true;
            }
            if (_deactivateWorkload != null)
            {
                try
                {
                    _deactivateWorkload();
                }
                catch (Exception exception)
                {
                    Logger.Error("Authenticated workload deactivation failed.", exception);
                    SetStatus(
                        AuthenticationState.Faulted,
                        "停止认证工作负载失败，后台任务状态未知。",
                        0);
                    return false;
                }
            }
            lock (_sync)
            {
                _workloadActive = false;
                _mqttConfig = null;
            }
            return true;
        }

        /// <summary>
        /// Changes the message only while started with the workload running, because activation
        /// returns without activating after a Stop.
        /// </summary>
        private void SetActiveStatusIfStarted(string message, int code)
        {
            lock (_workloadLifecycleGate)
            {
                bool workloadActive;
                lock (_sync)
                {
                    workloadActive = _workloadActive;
                }
                if (Interlocked.CompareExchange(ref _started, 0, 0) != 0 && workloadActive)
                {
                    SetStatus(AuthenticationState.Active, message, code);
                }
            }
        }

        /// <summary>
        /// The company name is read from the cached identity on every change, so it appears as soon
        /// as an identity is loaded.
        /// </summary>
        private AuthenticationStatusSnapshot SetStatus(
            AuthenticationState state,
            string message,
            int code)
        {
            AuthenticationStatusSnapshot snapshot;
            lock (_sync)
            {
                string companyName = _persistentState != null && _persistentState.Identity != null
                    ? _persistentState.Identity.CompanyName
                    : "";
                _status = NewStatus(state, message, code, companyName);
                snapshot = _status.Clone();
            }
            // The copied delegate cannot become null between the check and the call if a
            // subscriber detaches.
            Action<AuthenticationStatusSnapshot> changed = StatusChanged;
            if (changed != null)
            {
                try
                {
                    changed(snapshot.Clone());
                }
                catch
                {
                }
            }
            return snapshot;
        }

        /// <summary>
        /// Null message or company name become empty strings, so snapshots never carry nulls in
        /// those fields.
        /// </summary>
        private AuthenticationStatusSnapshot NewStatus(
            AuthenticationState state,
            string message,
            int code,
            string companyName)
        {
            return new AuthenticationStatusSnapshot
            {
                State = state,
                Message = message ?? "",
                Code = code,
                CompanyName = companyName ?? "",
                RegisterUrl = _registerUrl ?? ""
            };
        }

        /// <summary>
        /// False for an unparseable token or one whose expiry is at or before `nowUtc`. Expiry
        /// exactly equal to now counts as invalid.
        /// </summary>
        private static bool TryGetValidExpiration(string token, DateTime nowUtc, out DateTime expirationUtc)
        {
            return AuthenticationCrypto.TryGetJwtExpirationUtc(token, out expirationUtc)
                && expirationUtc > nowUtc;
        }

        /// <summary>
        /// Accepts exactly 32 lowercase hex characters. Login lowercases first, so this rejects
        /// only wrong lengths or non-hex characters.
        /// </summary>
        private static bool IsMd5Hex(string value)
        {
            if (value == null || value.Length != 32) return false;
            foreach (char ch in value)
            {
                if (!((ch >= '0' && ch <= '9') || (ch >= 'a' && ch <= 'f')))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Trailing slashes are removed before appending, so "base/" and "base" both give
        /// "base/register". A blank base gives an empty string.
        /// </summary>
        private static string BuildRegisterUrl(string baseUrl)
        {
            string normalized = (baseUrl ?? "").Trim().TrimEnd('/');
            return normalized.Length == 0 ? "" : normalized + "/register";
        }

        private static int VolatileRead(ref int value)
        {
            // A compare-exchange with equal value and comparand returns the current value with a
            // full fence and leaves it unchanged.
            return Interlocked.CompareExchange(ref value, 0, 0);
        }

        private void ThrowIfDisposed()
        {
            if (VolatileRead(ref _disposed) != 0)
            {
                throw new ObjectDisposedException("AuthenticationCoordinator");
            }
        }

        /// <summary>
        /// Runs at most once. Stop failures are logged, not thrown. Afterwards Start, Login and
        /// Logout throw ObjectDisposedException, while GetStatus and Stop still work.
        /// </summary>
        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
            {
                return;
            }
            try
            {
                Stop();
            }
            catch (Exception exception)
            {
                Logger.Error(
                    "Authentication coordinator disposal could not stop the workload.",
                    exception);
            }
        }
    }
}
