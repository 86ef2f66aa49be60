/*
 * Loads the service's INI settings into an object that starts from built-in defaults and writes
 * them back. Load first rewrites the file to strip credential-like keys from [Mqtt]. It then
 * parses section headers and key=value lines through Apply and lets the [Environment] preset
 * overwrite the API and MQTT endpoints. Apply quietly ignores values it can't parse or that are
 * out of range, but an invalid environment name or preset endpoint throws InvalidDataException.
 * Save serializes the fields back into fixed sections. It reuses the same environment-name check,
 * so it throws before writing anything if that name is invalid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using AutoBidShared;

namespace AutoBidService
{
    /// <summary>
    /// Mutable settings holder. The public fields keep their initializer defaults for any key the
    /// file does not supply or supplies with an unusable value.
    /// </summary>
    internal sealed class ServiceConfig
    {
        public const string ProductionEnvironment = "Production";
        public const string TestEnvironment = "Test";
        public const string CustomEnvironment = "Custom";

        /// <summary>
        /// Set once a valid [Schedule] SubmitHours is applied; from then on any SubmitDays key
        /// later in the file is ignored.
        /// </summary>
        private bool _hasSubmitHoursSetting;
        /// <summary>
        /// Raw value from [Environment] Active until ApplySelectedEnvironment replaces it with the
        /// canonical spelling of Production, Test or Custom.
        /// </summary>
        public string ActiveEnvironment = CustomEnvironment;
        /// <summary>
        /// The four preset endpoint fields can be overridden by the [Production] and [Test]
        /// sections, and are copied into ApiBaseUrl and MqttBrokerUri only when that environment is
        /// active.
        /// </summary>
        public string ProductionApiBaseUrl = "https://autobid.example";
        public string ProductionMqttBrokerUri = "ws://autobid.example:8083/mqtt";
        public string TestApiBaseUrl = "http://10.10.0.91:8600";
        public string TestMqttBrokerUri = "mqtt://10.10.0.114:1883";
        public bool WorkerEnabled = true;
        public string WorkerExe = "AutoBidWorker.exe";
        public bool WorkerRunAsInteractiveUser = true;
        public int WorkerInteractiveRetrySeconds = 10;
        public int StopTimeoutSeconds = 10;
        /// <summary>
        /// 30 * 60 = 1800 seconds; Apply accepts only positive overrides.
        /// </summary>
        public int WorkerJobTimeoutSeconds = 30 * 60;
        public int SubmitHoursBeforeDeadline = 0;
        public int ClarificationDaysBeforeDeadline = 1;
        public int SignInTimeMinutes = 30;
        public int BrareliaCaSignComWarnSeconds = 30;
        /// <summary>
        /// ApiBaseUrl and MqttBrokerUri come from [Api] and [Mqtt] in Custom mode, but in
        /// Production or Test mode the validated preset overwrites them.
        /// </summary>
        public string ApiBaseUrl = "";
        public int ApiTimeoutSeconds = 30;
        public string DeviceId = "";
        public bool MqttEnabled = false;
        public bool MqttPreferApiConfig = true;
        public string MqttBrokerUri = "";
        public string MqttUsername = "";
        public string MqttPassword = "";
        /// <summary>
        /// Apply has no branch for the Username, Password, ClientId or CompanyCode keys, and the
        /// cleanup step removes them from the file first, so these fields keep their defaults after
        /// Load.
        /// </summary>
        public string MqttClientId = "";
        public string MqttCompanyCode = "";
        public bool MqttCleanSession = false;
        public bool MqttAutoRecoverPoisonedSession = true;
        /// <summary>
        /// In MQTT 5 the maximum session expiry interval means the session never expires; Apply
        /// accepts any value that parses as uint, including 0.
        /// </summary>
        public uint MqttSessionExpiryIntervalSeconds = uint.MaxValue;
        public int MqttKeepAliveSeconds = 60;
        public int MqttReconnectDelaySeconds = 5;
        public int MqttSubscribeQos = 1;
        public bool UpdateEnabled = false;
        public string UpdateCheckUrl = "";
        public int UpdateCheckIntervalMinutes = 60;
        public int UpdateInitialDelaySeconds = 60;
        public string UpdateUpdaterExe = "AutoBidUpdater.exe";
        public string UpdateInstallerArguments =
            "/VERYSILENT /SUPPRESSMSGBOXES /NORESTART /AUTOUPDATE=1 /CLOSEAPPLICATIONS /FORCECLOSEAPPLICATIONS";
        public int UpdateDownloadTimeoutSeconds = 300;
        public int UpdateWaitServiceStopSeconds = 60;
        /// <summary>
        /// Waiting for the current task and running the installer both default to 30 * 60 = 1800
        /// seconds.
        /// </summary>
        public int UpdateWaitCurrentTaskSeconds = 30 * 60;
        public int UpdateInstallerTimeoutSeconds = 30 * 60;

        /// <summary>
        /// Builds a config from baseDir\AutoBidService.ini. A missing file gives pure defaults and
        /// skips the cleanup and the environment step. Otherwise the file may be rewritten before
        /// parsing, and IO or validation exceptions propagate to the caller.
        /// </summary>
        public static ServiceConfig Load(string baseDir)
        {
            var cfg = new ServiceConfig();
            var iniPath = Path.Combine(baseDir, "AutoBidService.ini");
            if (!File.Exists(iniPath)) return cfg;
            // Runs before parsing so that a file with removed keys is persisted. Parsing then
            // rereads the cleaned file, although Apply would ignore those keys anyway.
            RemoveLegacyRuntimeMqttSecrets(iniPath);

            // Lines before the first header get section "", which Apply matches to nothing, so
            // they are ignored.
            var section = "";
            foreach (var raw in File.ReadAllLines(iniPath))
            {
                var line = raw.Trim();
                if (line.Length == 0) continue;
                // Only whole-line comments are recognized; a ';' or '#' after a value stays part
                // of the value.
                if (line.StartsWith(";", StringComparison.Ordinal) || line.StartsWith("#", StringComparison.Ordinal)) continue;
                // Any line wrapped in brackets switches the section. "[ Mqtt ]" becomes "Mqtt"
                // after the inner Trim, and "[]" becomes an empty section.
                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                var idx = line.IndexOf('=');
                // Splits at the first '=', so "CheckUrl=a=b" gives value "a=b". Lines with no '='
                // or with '=' first (empty key) are skipped.
                if (idx <= 0) continue;
                // Keys are applied in file order, so a repeated key ends with its last valid
                // value.
                cfg.Apply(section, line.Substring(0, idx).Trim(), line.Substring(idx + 1).Trim());
            }
            // SECURITY: the environment preset owns both the API origin
            // and the MQTT broker as one unit, regardless of any legacy
            // values appearing later in the file. A production switch
            // can no longer be undone by forgotten Api/Mqtt test lines.
            cfg.ApplySelectedEnvironment();
            return cfg;
        }

        /// <summary>
        /// Rewrites the whole file from the current fields. Any comments or unknown keys in the
        /// existing file are lost, and [Device] and the MQTT credential fields are not written.
        /// </summary>
        public void Save(string baseDir)
        {
            var iniPath = Path.Combine(baseDir, "AutoBidService.ini");
            var sb = new StringBuilder();
            sb.AppendLine("# Active 可选：Production（正式服）、Test（测试服）、Custom（使用 [Api]/[Mqtt] 自定义地址）");
            sb.AppendLine("[Environment]");
            // NormalizeEnvironmentName throws here for an unknown name, so the file is never left
            // half-written by this method.
            sb.AppendLine("Active=" + NormalizeEnvironmentName(ActiveEnvironment));
            sb.AppendLine();
            sb.AppendLine("[Production]");
            sb.AppendLine("ApiBaseUrl=" + ProductionApiBaseUrl);
            sb.AppendLine("MqttBrokerUri=" + ProductionMqttBrokerUri);
            sb.AppendLine();
            sb.AppendLine("[Test]");
            sb.AppendLine("ApiBaseUrl=" + TestApiBaseUrl);
            sb.AppendLine("MqttBrokerUri=" + TestMqttBrokerUri);
            sb.AppendLine();
            sb.AppendLine("[Worker]");
            sb.AppendLine("Enabled=" + WorkerEnabled.ToString().ToLowerInvariant());
            sb.AppendLine("Exe=" + WorkerExe);
            sb.AppendLine("RunAsInteractiveUser=" + WorkerRunAsInteractiveUser.ToString().ToLowerInvariant());
            sb.AppendLine("InteractiveRetrySeconds=" + WorkerInteractiveRetrySeconds.ToString());
            sb.AppendLine("StopTimeoutSeconds=" + StopTimeoutSeconds.ToString());
            sb.AppendLine("JobTimeoutSeconds=" + WorkerJobTimeoutSeconds.ToString());
            sb.AppendLine();
            sb.AppendLine("[Schedule]");
            sb.AppendLine("# SubmitHours=0 表示生成投标文件后实时投标；其他值均从截止日 00:00 向前计算");
            sb.AppendLine("SubmitHours=" + SubmitHoursBeforeDeadline.ToString());
            sb.AppendLine("# 兼容旧任务：独立澄清检查按截止时间提前天数计算；新任务随签到执行");
            sb.AppendLine("ClarificationDays=" + ClarificationDaysBeforeDeadline.ToString());
            // SignInTimeMinutes is stored as a minute count and written in the text form produced
            // by TaskScheduleSettings.FormatTime, which Apply reads back through TryParseTime.
            sb.AppendLine("SignInTime=" + TaskScheduleSettings.FormatTime(SignInTimeMinutes));
            sb.AppendLine();
            sb.AppendLine("[Mqtt]");
            sb.AppendLine("Enabled=" + MqttEnabled.ToString().ToLowerInvariant());
            sb.AppendLine("PreferApiConfig=" + MqttPreferApiConfig.ToString().ToLowerInvariant());
            sb.AppendLine("BrokerUri=" + MqttBrokerUri);
            sb.AppendLine("CleanSession=" + MqttCleanSession.ToString().ToLowerInvariant());
            sb.AppendLine("AutoRecoverPoisonedSession=" + MqttAutoRecoverPoisonedSession.ToString().ToLowerInvariant());
            sb.AppendLine("SubscribeQos=" + MqttSubscribeQos.ToString());
            sb.AppendLine("SessionExpiryIntervalSeconds=" + MqttSessionExpiryIntervalSeconds.ToString());
            sb.AppendLine("KeepAliveSeconds=" + MqttKeepAliveSeconds.ToString());
            sb.AppendLine("ReconnectDelaySeconds=" + MqttReconnectDelaySeconds.ToString());
            sb.AppendLine();
            sb.AppendLine("[brarelia_ca]");
            sb.AppendLine("SignComWarnSeconds=" + BrareliaCaSignComWarnSeconds.ToString());
            sb.AppendLine();
            sb.AppendLine("[Api]");
            sb.AppendLine("BaseUrl=" + ApiBaseUrl);
            sb.AppendLine("TimeoutSeconds=" + ApiTimeoutSeconds.ToString());
            sb.AppendLine();
            sb.AppendLine("[Update]");
            sb.AppendLine("Enabled=" + UpdateEnabled.ToString().ToLowerInvariant());
            sb.AppendLine("CheckUrl=" + UpdateCheckUrl);
            sb.AppendLine("CheckIntervalMinutes=" + UpdateCheckIntervalMinutes.ToString());
            sb.AppendLine("InitialDelaySeconds=" + UpdateInitialDelaySeconds.ToString());
            sb.AppendLine("UpdaterExe=" + UpdateUpdaterExe);
            sb.AppendLine("InstallerArguments=" + UpdateInstallerArguments);
            sb.AppendLine("DownloadTimeoutSeconds=" + UpdateDownloadTimeoutSeconds.ToString());
            sb.AppendLine("WaitServiceStopSeconds=" + UpdateWaitServiceStopSeconds.ToString());
            sb.AppendLine("WaitCurrentTaskSeconds=" + UpdateWaitCurrentTaskSeconds.ToString());
            sb.AppendLine("InstallerTimeoutSeconds=" + UpdateInstallerTimeoutSeconds.ToString());
            // Not atomic, unlike the temp-file replace used by the cleanup step.
            File.WriteAllText(iniPath, sb.ToString());
        }

        /// <summary>
        /// Routes one key/value pair by section and key, comparing both case-insensitively except
        /// for the brarelia_ca section name. Unknown sections and keys fall through with no effect,
        /// as do values that fail the parse or range check, so the previous value stays.
        /// </summary>
        private void Apply(string section, string key, string value)
        {
            // Each of the first three branches returns, so the later if/else chain only sees the
            // remaining sections.
            if (string.Equals(section, "Environment", StringComparison.OrdinalIgnoreCase))
            {
                if (string.Equals(key, "Active", StringComparison.OrdinalIgnoreCase))
                    ActiveEnvironment = (value ?? "").Trim();
                return;
            }
            if (string.Equals(section, ProductionEnvironment, StringComparison.OrdinalIgnoreCase))
            {
                ApplyEnvironmentEndpoint(key, value, production: true);
                return;
            }
            if (string.Equals(section, TestEnvironment, StringComparison.OrdinalIgnoreCase))
            {
                ApplyEnvironmentEndpoint(key, value, production: false);
                return;
            }
            if (string.Equals(section, "Worker", StringComparison.OrdinalIgnoreCase))
            {
                if (string.Equals(key, "Enabled", StringComparison.OrdinalIgnoreCase))
                {
                    // Unlike TryParseBool, this branch accepts only true, 1 or yes and treats
                    // anything else, including "on" or a typo, as false rather than keeping the
                    // old value.
                    WorkerEnabled = string.Equals(value, "true", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(value, "1", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase);
                }
                else if (string.Equals(key, "Exe", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(value))
                    WorkerExe = value;
                else if (string.Equals(key, "RunAsInteractiveUser", StringComparison.OrdinalIgnoreCase)
                    && TryParseBool(value, out var runAsInteractive))
                    WorkerRunAsInteractiveUser = runAsInteractive;
                else if (string.Equals(key, "InteractiveRetrySeconds", StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(value, out var retrySeconds)
                    && retrySeconds > 0)
                    WorkerInteractiveRetrySeconds = retrySeconds;
                else if (string.Equals(key, "StopTimeoutSeconds", StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(value, out var stopTimeoutSeconds)
                    && stopTimeoutSeconds > 0)
                    StopTimeoutSeconds = stopTimeoutSeconds;
                else if (string.Equals(key, "JobTimeoutSeconds", StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(value, out var jobTimeoutSeconds)
                    && jobTimeoutSeconds > 0)
                    WorkerJobTimeoutSeconds = jobTimeoutSeconds;
            }
            else if (string.Equals(section, "brarelia_ca", StringComparison.Ordinal))
            {
                // The section name is compared case-sensitively, so "[Brarelia_CA]" is ignored;
                // the warning threshold must be positive.
                if (string.Equals(key, "SignComWarnSeconds", StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(value, out var signWarn) && signWarn > 0)
                    BrareliaCaSignComWarnSeconds = signWarn;
            }
            else if (string.Equals(section, "Schedule", StringComparison.OrdinalIgnoreCase))
            {
                // SubmitHours is accepted in 0..8760 (24 * 365) and takes precedence over
                // SubmitDays once it has been seen.
                if (string.Equals(key, "SubmitHours", StringComparison.OrdinalIgnoreCase))
                {
                    if (int.TryParse(value, out var submitHours) && submitHours >= 0 && submitHours <= 24 * 365)
                    {
                        SubmitHoursBeforeDeadline = submitHours;
                        _hasSubmitHoursSetting = true;
                    }
                }
                else if (string.Equals(key, "SubmitDays", StringComparison.OrdinalIgnoreCase) && !_hasSubmitHoursSetting)
                {
                    // SubmitDays is converted to hours, so SubmitDays=2 gives 48. It applies only
                    // before any valid SubmitHours; a SubmitHours later in the file still
                    // overwrites it.
                    if (int.TryParse(value, out var submitDays) && submitDays >= 0 && submitDays <= 365)
                        SubmitHoursBeforeDeadline = submitDays * 24;
                }
                else if (string.Equals(key, "ClarificationDays", StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(value, out var clarificationDays)
                    && clarificationDays >= 1 && clarificationDays <= 365)
                    ClarificationDaysBeforeDeadline = clarificationDays;
                else if (string.Equals(key, "SignInTime", StringComparison.OrdinalIgnoreCase)
                    && TaskScheduleSettings.TryParseTime(value, out var signInTime)
                    && signInTime >= 30)
                    SignInTimeMinutes = signInTime;
            }
            else if (string.Equals(section, "Mqtt", StringComparison.OrdinalIgnoreCase))
            {
                // Boolean keys go through TryParseBool, so an unrecognized word leaves the current
                // value. BrokerUri is stored unvalidated and is replaced by the preset unless the
                // environment is Custom.
                if (string.Equals(key, "Enabled", StringComparison.OrdinalIgnoreCase)
                    && TryParseBool(value, out var enabled))
                    MqttEnabled = enabled;
                else if (string.Equals(key, "PreferApiConfig", StringComparison.OrdinalIgnoreCase)
                    && TryParseBool(value, out var preferApiConfig))
                    MqttPreferApiConfig = preferApiConfig;
                else if (string.Equals(key, "BrokerUri", StringComparison.OrdinalIgnoreCase))
                    MqttBrokerUri = value;
                else if (string.Equals(key, "CleanSession", StringComparison.OrdinalIgnoreCase)
                    && TryParseBool(value, out var cleanSession))
                    MqttCleanSession = cleanSession;
                else if (string.Equals(key, "AutoRecoverPoisonedSession", StringComparison.OrdinalIgnoreCase)
                    && TryParseBool(value, out var autoRecoverPoisonedSession))
                    MqttAutoRecoverPoisonedSession = autoRecoverPoisonedSession;
                else if (string.Equals(key, "SubscribeQos", StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(value, out var subscribeQos) && subscribeQos >= 0 && subscribeQos <= 2)
                    MqttSubscribeQos = subscribeQos;
                else if (string.Equals(key, "SessionExpiryIntervalSeconds", StringComparison.OrdinalIgnoreCase)
                    && uint.TryParse(value, out var sessionExpiryIntervalSeconds))
                    MqttSessionExpiryIntervalSeconds = sessionExpiryIntervalSeconds;
                else if (string.Equals(key, "KeepAliveSeconds", StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(value, out var keepAliveSeconds) && keepAliveSeconds > 0)
                    MqttKeepAliveSeconds = keepAliveSeconds;
                else if (string.Equals(key, "ReconnectDelaySeconds", StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(value, out var reconnectDelaySeconds) && reconnectDelaySeconds > 0)
                    MqttReconnectDelaySeconds = reconnectDelaySeconds;
            }
            else if (string.Equals(section, "Device", StringComparison.OrdinalIgnoreCase))
            {
                // DeviceId is taken as-is, including an empty value.
                if (string.Equals(key, "DeviceId", StringComparison.OrdinalIgnoreCase))
                    DeviceId = value;
            }
            else if (string.Equals(section, "Api", StringComparison.OrdinalIgnoreCase))
            {
                if (string.Equals(key, "BaseUrl", StringComparison.OrdinalIgnoreCase))
                    ApiBaseUrl = (value ?? "").Trim().TrimEnd('/');
                else if (string.Equals(key, "TimeoutSeconds", StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(value, out var timeoutSeconds) && timeoutSeconds > 0 && timeoutSeconds <= 600)
                    ApiTimeoutSeconds = timeoutSeconds;
            }
            else if (string.Equals(section, "Update", StringComparison.OrdinalIgnoreCase))
            {
                // CheckUrl and InstallerArguments accept any value, even empty.
                // InitialDelaySeconds and WaitCurrentTaskSeconds allow 0, and the remaining
                // numeric keys must be positive.
                if (string.Equals(key, "Enabled", StringComparison.OrdinalIgnoreCase) && TryParseBool(value, out var updateEnabled))
                    UpdateEnabled = updateEnabled;
                else if (string.Equals(key, "CheckUrl", StringComparison.OrdinalIgnoreCase))
                    UpdateCheckUrl = value;
                else if (string.Equals(key, "CheckIntervalMinutes", StringComparison.OrdinalIgnoreCase) && int.TryParse(value, out var updateCheckInterval) && updateCheckInterval > 0)
                    UpdateCheckIntervalMinutes = updateCheckInterval;
                else if (string.Equals(key, "InitialDelaySeconds", StringComparison.OrdinalIgnoreCase) && int.TryParse(value, out var updateInitialDelay) && updateInitialDelay >= 0)
                    UpdateInitialDelaySeconds = updateInitialDelay;
                else if (string.Equals(key, "UpdaterExe", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(value))
                    UpdateUpdaterExe = value;
                else if (string.Equals(key, "InstallerArguments", StringComparison.OrdinalIgnoreCase))
                    UpdateInstallerArguments = value;
                else if (string.Equals(key, "DownloadTimeoutSeconds", StringComparison.OrdinalIgnoreCase) && int.TryParse(value, out var downloadTimeout) && downloadTimeout > 0)
                    UpdateDownloadTimeoutSeconds = downloadTimeout;
                else if (string.Equals(key, "WaitServiceStopSeconds", StringComparison.OrdinalIgnoreCase) && int.TryParse(value, out var waitServiceStop) && waitServiceStop > 0)
                    UpdateWaitServiceStopSeconds = waitServiceStop;
                else if (string.Equals(key, "WaitCurrentTaskSeconds", StringComparison.OrdinalIgnoreCase) && int.TryParse(value, out var waitCurrentTask) && waitCurrentTask >= 0)
                    UpdateWaitCurrentTaskSeconds = waitCurrentTask;
                else if (string.Equals(key, "InstallerTimeoutSeconds", StringComparison.OrdinalIgnoreCase) && int.TryParse(value, out var installerTimeout) && installerTimeout > 0)
                    UpdateInstallerTimeoutSeconds = installerTimeout;
            }
        }

        /// <summary>
        /// Stores a [Production] or [Test] endpoint into the matching preset field; keys other than
        /// ApiBaseUrl and MqttBrokerUri are ignored. Values are not validated here, only when that
        /// preset is selected.
        /// </summary>
        private void ApplyEnvironmentEndpoint(string key, string value, bool production)
        {
            var normalized = (value ?? "").Trim();
            if (string.Equals(key, "ApiBaseUrl", StringComparison.OrdinalIgnoreCase))
            {
                // Only the API URL loses trailing slashes; the broker URI keeps its path, for
                // example a websocket path.
                normalized = normalized.TrimEnd('/');
                if (production) ProductionApiBaseUrl = normalized;
                else TestApiBaseUrl = normalized;
                return;
            }
            if (string.Equals(key, "MqttBrokerUri", StringComparison.OrdinalIgnoreCase))
            {
                if (production) ProductionMqttBrokerUri = normalized;
                else TestMqttBrokerUri = normalized;
            }
        }

        /// <summary>
        /// Runs after all lines are parsed, so the preset wins regardless of where [Api] or [Mqtt]
        /// appear in the file. It throws InvalidDataException for a bad environment name or an
        /// invalid preset endpoint.
        /// </summary>
        private void ApplySelectedEnvironment()
        {
            // Stores the canonical spelling back, so "production" becomes "Production" and Save
            // writes it in that form.
            var active = NormalizeEnvironmentName(ActiveEnvironment);
            ActiveEnvironment = active;
            // Custom keeps whatever [Api] BaseUrl and [Mqtt] BrokerUri supplied, without endpoint
            // validation.
            if (string.Equals(active, CustomEnvironment, StringComparison.OrdinalIgnoreCase))
                return;
            if (string.Equals(active, ProductionEnvironment, StringComparison.OrdinalIgnoreCase))
            {
                ApiBaseUrl = RequireHttpEndpoint(ProductionApiBaseUrl, "[Production] ApiBaseUrl");
                MqttBrokerUri = RequireMqttEndpoint(
                    ProductionMqttBrokerUri,
                    "[Production] MqttBrokerUri");
                return;
            }
            // Reaching this point means the name is Test, because NormalizeEnvironmentName throws
            // for anything other than the three known names.
            ApiBaseUrl = RequireHttpEndpoint(TestApiBaseUrl, "[Test] ApiBaseUrl");
            MqttBrokerUri = RequireMqttEndpoint(TestMqttBrokerUri, "[Test] MqttBrokerUri");
        }

        /// <summary>
        /// Maps a case-insensitive match to the constant's spelling. Null, empty or whitespace
        /// becomes Custom, and any other text throws with the offending value in the message.
        /// </summary>
        private static string NormalizeEnvironmentName(string value)
        {
            var normalized = (value ?? "").Trim();
            if (normalized.Length == 0
                || string.Equals(normalized, CustomEnvironment, StringComparison.OrdinalIgnoreCase))
                return CustomEnvironment;
            if (string.Equals(normalized, ProductionEnvironment, StringComparison.OrdinalIgnoreCase))
                return ProductionEnvironment;
            if (string.Equals(normalized, TestEnvironment, StringComparison.OrdinalIgnoreCase))
                return TestEnvironment;
            throw new InvalidDataException(
                "[Environment] Active 只能是 Production、Test 或 Custom，当前值：" + normalized);
        }

        private static string RequireHttpEndpoint(string value, string name)
        {
            var endpoint = (value ?? "").Trim().TrimEnd('/');
            Uri uri;
            if (!Uri.TryCreate(endpoint, UriKind.Absolute, out uri)
                || (!string.Equals(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidDataException(name + " 必须是有效的 HTTP 或 HTTPS 地址。");
            return endpoint;
        }

        /// <summary>
        /// Accepts only absolute URIs whose scheme is mqtt, tcp, ws or wss, compared
        /// case-insensitively. The returned value is trimmed but otherwise unchanged.
        /// </summary>
        private static string RequireMqttEndpoint(string value, string name)
        {
            var endpoint = (value ?? "").Trim();
            Uri uri;
            if (!Uri.TryCreate(endpoint, UriKind.Absolute, out uri)
                || (!string.Equals(uri.Scheme, "mqtt", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(uri.Scheme, "tcp", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(uri.Scheme, "ws", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(uri.Scheme, "wss", StringComparison.OrdinalIgnoreCase)))
                throw new InvalidDataException(name + " 必须是有效的 mqtt、tcp、ws 或 wss 地址。");
            return endpoint;
        }

        /// <summary>
        /// Recognizes true/1/yes/on and false/0/no/off after trimming, ignoring case.
        /// </summary>
        private static bool TryParseBool(string value, out bool result)
        {
            var normalized = (value ?? "").Trim();
            if (string.Equals(normalized, "true", StringComparison.OrdinalIgnoreCase)
                || string.Equals(normalized, "1", StringComparison.OrdinalIgnoreCase)
                || string.Equals(normalized, "yes", StringComparison.OrdinalIgnoreCase)
                || string.Equals(normalized, "on", StringComparison.OrdinalIgnoreCase))
            {
                result = true;
                return true;
            }
            if (string.Equals(normalized, "false", StringComparison.OrdinalIgnoreCase)
                || string.Equals(normalized, "0", StringComparison.OrdinalIgnoreCase)
                || string.Equals(normalized, "no", StringComparison.OrdinalIgnoreCase)
                || string.Equals(normalized, "off", StringComparison.OrdinalIgnoreCase))
            {
                result = false;
                return true;
            }
            // An unrecognized value reports failure, and callers then keep the field's current
            // value.
            result = false;
            return false;
        }

        /// <summary>
        /// Deletes lines in [Mqtt] whose key IsSensitiveRuntimeMqttKey matches and keeps every
        /// other line byte-for-byte, including comments and spacing. It writes nothing when no line
        /// was removed.
        /// </summary>
        private static void RemoveLegacyRuntimeMqttSecrets(string path)
        {
            var lines = File.ReadAllLines(path);
            var cleaned = new List<string>(lines.Length);
            var section = "";
            var changed = false;
            foreach (var raw in lines)
            {
                // The header test matches Load's test, so sections are tracked the same way in
                // both passes.
                var line = (raw ?? "").Trim();
                if (line.StartsWith("[", StringComparison.Ordinal)
                    && line.EndsWith("]", StringComparison.Ordinal))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    cleaned.Add(raw);
                    continue;
                }
                string key;
                // TryGetIniKey applies Load's comment and '=' rules, so only lines Load would
                // treat as settings can be dropped; a commented-out "; Password=x" survives.
                if (string.Equals(section, "Mqtt", StringComparison.OrdinalIgnoreCase)
                    && TryGetIniKey(line, out key)
                    && IsSensitiveRuntimeMqttKey(key))
                {
                    changed = true;
                    continue;
                }
                cleaned.Add(raw);
            }
            if (!changed) return;

            // The temp and backup files sit in the same directory as the INI, so File.Replace
            // works on one volume.
            var directory = Path.GetDirectoryName(Path.GetFullPath(path));
            var tempPath = Path.Combine(directory,
                ".AutoBidService.ini." + Guid.NewGuid().ToString("N") + ".tmp");
            // The backup name is fixed, so a leftover from an earlier failed run is removed before
            // the replace.
            var backupPath = Path.Combine(directory, ".AutoBidService.ini.migration.backup");
            try
            {
                TryDelete(backupPath);
                // UTF8Encoding(false) writes no byte-order mark.
                File.WriteAllLines(tempPath, cleaned.ToArray(), new UTF8Encoding(false));
                // Swaps the cleaned content in for the original and moves the original to
                // backupPath. The final argument ignores metadata merge errors. Exceptions here
                // propagate out of Load.
                File.Replace(tempPath, path, backupPath, true);
                // The backup still holds the removed secrets, so it is deleted as soon as the
                // replace succeeds.
                if (File.Exists(backupPath)) File.Delete(backupPath);
            }
            finally
            {
                // Runs whether or not the replace succeeded, so neither the temp copy nor the
                // backup is left behind. Failures here are swallowed.
                TryDelete(tempPath);
                TryDelete(backupPath);
            }
        }

        /// <summary>
        /// Extracts the trimmed key of a key=value line. Blank lines, ';' or '#' comments, and
        /// lines with no '=' or a leading '=' return false with key set to "".
        /// </summary>
        private static bool TryGetIniKey(string line, out string key)
        {
            key = "";
            if (string.IsNullOrWhiteSpace(line)
                || line.StartsWith(";", StringComparison.Ordinal)
                || line.StartsWith("#", StringComparison.Ordinal))
                return false;
            var equals = line.IndexOf('=');
            if (equals <= 0) return false;
            key = line.Substring(0, equals).Trim();
            return key.Length > 0;
        }

        /// <summary>
        /// Matches the credential and token key names that get stripped from [Mqtt], comparing
        /// case-insensitively.
        /// </summary>
        private static bool IsSensitiveRuntimeMqttKey(string key)
        {
            return string.Equals(key, "Password", StringComparison.OrdinalIgnoreCase)
                || string.Equals(key, "ClientId", StringComparison.OrdinalIgnoreCase)
                || string.Equals(key, "Username", StringComparison.OrdinalIgnoreCase)
                || string.Equals(key, "CompanyCode", StringComparison.OrdinalIgnoreCase)
                || string.Equals(key, "MqttToken", StringComparison.OrdinalIgnoreCase)
                || string.Equals(key, "AccessToken", StringComparison.OrdinalIgnoreCase)
                || string.Equals(key, "RefreshToken", StringComparison.OrdinalIgnoreCase)
                || string.Equals(key, "DeviceSecret", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Best-effort delete: a missing file is skipped and any exception is swallowed, so cleanup
        /// cannot replace an exception already thrown by the migration.
        /// </summary>
        private static void TryDelete(string path)
        {
            try
            {
                if (File.Exists(path)) File.Delete(path);
            }
            catch
            {
                // Never let cleanup failure mask the original migration state.
            }
        }
    }
}
