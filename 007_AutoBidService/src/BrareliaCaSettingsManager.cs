/*
 * Checks a signing PIN and passes it to a shared regional credential store under the
 * brarelia_signing_ca key. The result is a success flag plus a user-facing message, never an
 * exception. Each construction also runs the store's legacy Brarelia PIN migration before
 * IsConfigured or SetPin can be used.
 */
using System;

using AutoBidShared;

namespace AutoBidService
{
    /// <summary>
    /// Owns the persistent brarelia_signing_ca signing PIN.
    /// </summary>
    internal sealed class BrareliaCaSettingsManager
    {
        internal const int MaximumPinLength = 256;

        private readonly AutoBidShared.RegionalCaCredentialStore _store;

        public BrareliaCaSettingsManager(string dataDirectory)
        {
            _store = new AutoBidShared.RegionalCaCredentialStore(dataDirectory);
            _store.MigrateLegacyBrareliaCaPin();
        }

        public bool IsConfigured
        {
            get { return _store.IsConfigured("brarelia_signing_ca"); }
        }

        public BrareliaCaPinUpdateResult SetPin(string pin)
        {
            // Null becomes empty and surrounding whitespace is dropped before any check, so "
            // 1234 " is saved as "1234" and a PIN of only spaces is rejected as empty.
            string normalized = (pin ?? "").Trim();
            if (normalized.Length == 0)
                return Failure("请输入萧山签章锁 PIN。");
            if (normalized.Length > MaximumPinLength)
                return Failure("萧山签章锁 PIN 长度不能超过 " + MaximumPinLength + " 个字符。");

            try
            {
                _store.SavePin("brarelia_signing_ca", normalized);
                return new BrareliaCaPinUpdateResult
                {
                    Success = true,
                    Message = "萧山签章锁 PIN 已永久保存并生效。"
                };
            }
            catch
            {
                // The bare catch turns any exception from the store into this failure result, so
                // callers never see it thrown.
                return Failure("保存萧山签章锁 PIN 失败，请检查 AutoBid 公共数据目录权限。");
            }
        }
        private static BrareliaCaPinUpdateResult Failure(string message)
        {
            return new BrareliaCaPinUpdateResult
            {
                Success = false,
                Message = message
            };
        }
    }

    internal sealed class BrareliaCaPinUpdateResult
    {
        public bool Success;
        public string Message;
    }
}
