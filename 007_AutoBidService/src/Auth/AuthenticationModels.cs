/*
 * Defines the numeric result codes returned by the authentication service and the text shown for
 * each call's outcome, where a non-blank server message always wins over the built-in text. It
 * also holds the data shapes passed around during authentication: status snapshots, persisted
 * identity and tokens, company info, token and bind results, and MQTT settings. MqttRuntimeConfig
 * can merge locally configured values into itself, write itself into a ServiceConfig, and compare
 * itself with another instance. The clock and random types simply delegate to the system time and
 * to AuthenticationCrypto. AuthenticationApiException carries a result code and sorts codes into
 * terminal authentication failures and everything else.
 */
using System;
using System.Collections.Generic;

namespace AutoBidService.Auth {
    /// <summary>
    /// Apart from Success (200), each code is six digits whose first three match an HTTP status
    /// class, e.g. 401006 falls under 401.
    /// </summary>
    internal static class AuthenticationApiCodes {
        public const int Success = 200;
        public const int MissingParameter = 400001;
        public const int InvalidPhone = 400002;
        public const int InvalidCredentials = 401001;
        public const int InvalidOrExpiredAccessToken = 401003;
        public const int CompanyUnavailable = 401004;
        public const int SignatureValidationFailed = 401005;
        public const int InvalidOrExpiredRefreshToken = 401006;
        public const int AccessTokenInvalid = 403002;
        public const int InvalidCompanyCode = 403004;
        public const int DeviceChangeForbidden = 403005;
        public const int PhoneNotAssociatedWithCompany = 404002;
        public const int DeviceUnbound = 409007;
        public const int CompanyAlreadyBoundToDevice = 409008;
        public const int UnknownError = 500002;

        /// <summary>
        /// A server message that is not blank is returned trimmed; otherwise the code picks a fixed
        /// text. For example, code 401001 with serverMessage "  " is treated as blank and returns
        /// the wrong-credentials text. Success has no case of its own here, so the default branch
        /// returns the success text for 200 and the generic login-failure text for any other
        /// unlisted code.
        /// </summary>
        public static string ResolveLoginMessage(int code, string serverMessage) {
            if (!string.IsNullOrWhiteSpace(serverMessage)) return serverMessage.Trim();

            switch (code) {
                case MissingParameter: return "请求参数缺少必填字段";
                case InvalidPhone: return "手机号格式错误";
                case InvalidCredentials: return "手机号或密码错误";
                case InvalidCompanyCode: return "company_code 非法";
                case CompanyUnavailable: return "企业不存在或已停用";
                case DeviceUnbound: return "设备未绑定，请完成设备绑定";
                case DeviceChangeForbidden: return "不可更换设备，请联系管理员更换";
                case SignatureValidationFailed: return "设备签名校验失败";
                case UnknownError: return "未知错误";
                default: return code == Success ? "成功" : "登录失败";
            }
        }

        /// <summary>
        /// Same pattern as the login resolver, but it covers a different set of codes: an unlisted
        /// code such as 409007 returns the generic company-info failure text.
        /// </summary>
        public static string ResolveCompanyInfoMessage(int code, string serverMessage) {
            if (!string.IsNullOrWhiteSpace(serverMessage)) return serverMessage.Trim();

            switch (code) {
                case Success: return "成功";
                case MissingParameter: return "请求参数缺少必填字段";
                case CompanyUnavailable: return "企业不存在或已停用";
                case PhoneNotAssociatedWithCompany: return "该手机号未关联企业";
                case UnknownError: return "未知错误";
                default: return "获取公司信息失败";
            }
        }

        /// <summary>
        /// Both token codes are mapped here (401003 expired or invalid, 403002 illegal), and 409008
        /// is reported as the company already being bound to another device.
        /// </summary>
        public static string ResolveBindMessage(int code, string serverMessage) {
            if (!string.IsNullOrWhiteSpace(serverMessage)) return serverMessage.Trim();

            switch (code) {
                case Success: return "成功";
                case MissingParameter: return "请求参数缺少必填字段";
                case InvalidOrExpiredAccessToken: return "无效或已过期的 access_token";
                case CompanyUnavailable: return "企业不存在或已停用";
                case AccessTokenInvalid: return "access_token非法";
                case InvalidCompanyCode: return "company_code 非法";
                case CompanyAlreadyBoundToDevice: return "公司已绑定其他设备";
                case SignatureValidationFailed: return "设备签名校验失败";
                case UnknownError: return "未知错误";
                default: return "设备绑定失败";
            }
        }

        /// <summary>
        /// The texts for 403004 differ from those in ResolveBindMessage and ResolveLoginMessage
        /// only by a missing space, so callers comparing messages must not rely on one shared
        /// string.
        /// </summary>
        public static string ResolveMqttConfigMessage(int code, string serverMessage) {
            if (!string.IsNullOrWhiteSpace(serverMessage)) return serverMessage.Trim();

            switch (code) {
                case Success: return "成功";
                case MissingParameter: return "请求参数缺少必填字段";
                case InvalidOrExpiredAccessToken: return "无效或已过期的 access_token";
                case CompanyUnavailable: return "企业不存在或已停用";
                case AccessTokenInvalid: return "access_token非法";
                case InvalidCompanyCode: return "company_code非法";
                case DeviceChangeForbidden: return "不可更换设备，请联系管理员更换";
                case SignatureValidationFailed: return "设备签名校验失败";
                case UnknownError: return "未知错误";
                default: return "获取 MQTT 配置失败";
            }
        }

        /// <summary>
        /// 401006 is the only refresh-token code handled; the access-token codes fall through to
        /// the generic refresh-failure text.
        /// </summary>
        public static string ResolveRefreshMessage(int code, string serverMessage) {
            if (!string.IsNullOrWhiteSpace(serverMessage)) return serverMessage.Trim();

            switch (code) {
                case Success: return "成功";
                case MissingParameter: return "请求参数缺少必填字段";
                case InvalidOrExpiredRefreshToken: return "无效或已过期的 refresh_token";
                case CompanyUnavailable: return "企业不存在或已停用";
                case InvalidCompanyCode: return "company_code非法";
                case DeviceChangeForbidden: return "不可更换设备，请联系管理员更换";
                case SignatureValidationFailed: return "设备签名校验失败";
                case UnknownError: return "未知错误";
                default: return "刷新登录状态失败";
            }
        }
    }

    internal sealed class AuthenticationStatusSnapshot {
        public AuthenticationState State;
        public string Message;
        public int Code;
        public string CompanyName;
        public string RegisterUrl;

        /// <summary>
        /// Copies every field into a new instance, so a caller holding the copy does not see later
        /// field assignments made on the original.
        /// </summary>
        public AuthenticationStatusSnapshot Clone() {
            return new AuthenticationStatusSnapshot {
                State = State,
                Message = Message,
                Code = Code,
                CompanyName = CompanyName,
                RegisterUrl = RegisterUrl
            };
        }
    }

    internal sealed class MqttRuntimeConfig {
        public string BrokerUri;
        public string ClientId;
        public string Username;
        public string Password;
        public string CompanyCode;
        public bool CleanSession;
        public int SubscribeQos;

        /// <summary>
        /// Throws when config is null. Otherwise it enables MQTT and overwrites every MQTT field,
        /// and it also sets DeviceId to ClientId, so the device id in config always follows the
        /// broker client id.
        /// </summary>
        public void ApplyTo(ServiceConfig config) {
            if (config == null) throw new ArgumentNullException("config");

            config.MqttEnabled = true;
            config.MqttBrokerUri = BrokerUri;
            config.MqttClientId = ClientId;
            config.MqttUsername = Username;
            config.MqttPassword = Password;
            config.MqttCompanyCode = CompanyCode;
            config.MqttCleanSession = CleanSession;
            config.MqttSubscribeQos = SubscribeQos;
            config.DeviceId = ClientId;
        }

        /// <summary>
        /// Does nothing when config is null or MqttPreferApiConfig is set. The broker is replaced
        /// only by a non-blank configured value, trimmed, while CleanSession and SubscribeQos are
        /// always copied from config. If ApplyTo already wrote this instance into the same config,
        /// those copied values are the ones from this instance.
        /// </summary>
        public void ApplyConfiguredOverrides(ServiceConfig config) {
            if (config == null || config.MqttPreferApiConfig) return;

            if (!string.IsNullOrWhiteSpace(config.MqttBrokerUri)) {
                BrokerUri = config.MqttBrokerUri.Trim();
            }

            CleanSession = config.MqttCleanSession;
            SubscribeQos = config.MqttSubscribeQos;
        }

        public bool HasSameConnectionSettings(MqttRuntimeConfig other) {
            return other != null
                && string.Equals(BrokerUri, other.BrokerUri, StringComparison.OrdinalIgnoreCase)
                && string.Equals(ClientId, other.ClientId, StringComparison.Ordinal)
                && string.Equals(Username, other.Username, StringComparison.Ordinal)
                && string.Equals(Password, other.Password, StringComparison.Ordinal)
                && string.Equals(CompanyCode, other.CompanyCode, StringComparison.OrdinalIgnoreCase)
                && CleanSession == other.CleanSession
                && SubscribeQos == other.SubscribeQos;
        }
    }

    internal sealed class DeviceIdentity {
        public string CompanyCode;
        public string CompanyName;
        public string DeviceId;
        public string DeviceSecret;
        public string HardwareIdHash;
        public bool Bound;

        /// <summary>
        /// CompanyName and Bound are not checked, so an identity can be complete while still
        /// unbound.
        /// </summary>
        public bool IsComplete() {
            return !string.IsNullOrWhiteSpace(CompanyCode)
                && !string.IsNullOrWhiteSpace(DeviceId)
                && !string.IsNullOrWhiteSpace(DeviceSecret)
                && !string.IsNullOrWhiteSpace(HardwareIdHash);
        }
    }

    internal sealed class AuthenticationPersistentState {
        /// <summary>
        /// Starts at 1 for every new instance unless it is set to another value.
        /// </summary>
        public int Version = 1;
        public DeviceIdentity Identity;
        public string AccessToken;
        public string RefreshToken;
    }

    internal sealed class CompanyInfoResult {
        public string CompanyCode;
        public string CompanyName;
        public string UnifiedSocialCreditCode;
        public string DeviceId;
        /// <summary>
        /// Starts as an empty list, so it is never null unless the list is replaced.
        /// </summary>
        public List<CompanySubscription> Subscriptions = new List<CompanySubscription>();
    }

    internal sealed class CompanySubscription {
        public string SourceType;
        public string TradeType;
    }

    internal sealed class TokenResult {
        public bool Success;
        public int Code;
        public string Message;
        public string AccessToken;
        public string RefreshToken;
    }

    internal sealed class BindResult {
        public bool Success;
        public int Code;
        public string Message;
        public bool Bound;
    }

    internal sealed class SystemAuthenticationClock : IAuthenticationClock {
        public DateTime UtcNow {
            get { return DateTime.UtcNow; }
        }

        public long UnixMilliseconds {
            // Subtracts AuthenticationCrypto.UnixEpoch from the current UTC time. The cast to long
            // drops fractional milliseconds, truncating toward zero.
            get { return (long)(DateTime.UtcNow - AuthenticationCrypto.UnixEpoch).TotalMilliseconds; }
        }
    }

    internal sealed class CryptographicAuthenticationRandom : IAuthenticationRandom {
        /// <summary>
        /// Forwards byteCount unchanged to AuthenticationCrypto.GenerateRandomHex.
        /// </summary>
        public string Hex(int byteCount) {
            return AuthenticationCrypto.GenerateRandomHex(byteCount);
        }
    }

    internal sealed class AuthenticationApiException : Exception {
        /// <summary>
        /// A null or blank message is replaced with a generic authentication-request-failure text,
        /// so Message is never blank.
        /// </summary>
        public AuthenticationApiException(string message, int code, bool transient)
            : base(string.IsNullOrWhiteSpace(message) ? "认证服务请求失败" : message) {
            Code = code;
            IsTransient = transient;
        }

        public AuthenticationApiException(string message, int code, bool transient, Exception innerException)
            : base(string.IsNullOrWhiteSpace(message) ? "认证服务请求失败" : message, innerException) {
            Code = code;
            IsTransient = transient;
        }

        /// <summary>
        /// Set only through the constructors, together with IsTransient, which is stored
        /// independently of the code.
        /// </summary>
        public int Code { get; private set; }
        public bool IsTransient { get; private set; }
        /// <summary>
        /// True for exactly seven codes: signature failure, both access-token codes, the
        /// refresh-token code, company unavailable, device change forbidden and invalid company
        /// code. Codes such as 400001, 401001 or 500002 are not terminal here, whatever IsTransient
        /// says.
        /// </summary>
        public bool IsTerminalAuthenticationFailure {
            get {
                return Code == AuthenticationApiCodes.SignatureValidationFailed
                    || Code == AuthenticationApiCodes.InvalidOrExpiredAccessToken
                    || Code == AuthenticationApiCodes.InvalidOrExpiredRefreshToken
                    || Code == AuthenticationApiCodes.AccessTokenInvalid
                    || Code == AuthenticationApiCodes.CompanyUnavailable
                    || Code == AuthenticationApiCodes.DeviceChangeForbidden
                    || Code == AuthenticationApiCodes.InvalidCompanyCode;
            }
        }
    }
}
