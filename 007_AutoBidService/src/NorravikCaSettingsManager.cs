/*
 * Checks the norravik_ca password and stores it through the shared regional credential store under
 * its own key, apart from the Brarelia entry. It returns a success flag and a message rather than
 * throwing. Construction runs no migration, so IsConfigured reflects only what the store reports
 * for norravik_ca.
 */
using System;

using AutoBidShared;

namespace AutoBidService
{
    /// <summary>
    /// Owns the persistent credential used by the norravik_ca flow.
    /// This is separate from Brarelia signing-CA credentials.
    /// </summary>
    internal sealed class NorravikCaSettingsManager
    {
        internal const int MaximumPinLength = 256;

        private readonly AutoBidShared.RegionalCaCredentialStore _store;

        public NorravikCaSettingsManager(string dataDirectory)
        {
            _store = new AutoBidShared.RegionalCaCredentialStore(dataDirectory);
        }

        public bool IsConfigured
        {
            get { return _store.IsConfigured("norravik_ca"); }
        }

        public NorravikCaPinUpdateResult SetPin(string pin)
        {
            // Trimming happens before the length limit is checked, so 256 characters with padding
            // spaces still pass, while 257 non-blank characters fail.
            string normalized = (pin ?? "").Trim();
            if (normalized.Length == 0)
                return Failure("请输入 norravik_ca 密码。");
            if (normalized.Length > MaximumPinLength)
                return Failure("norravik_ca 密码长度不能超过 " + MaximumPinLength + " 个字符。");

            try
            {
                _store.SavePin("norravik_ca", normalized);
                return new NorravikCaPinUpdateResult
                {
                    Success = true,
                    Message = "norravik_ca 密码已永久保存并生效。"
                };
            }
            catch
            {
                // Every store error maps to this one message, and the exception itself is
                // discarded.
                return Failure("保存 norravik_ca 密码失败，请检查 AutoBid 公共数据目录权限。");
            }
        }
        private static NorravikCaPinUpdateResult Failure(string message)
        {
            return new NorravikCaPinUpdateResult
            {
                Success = false,
                Message = message
            };
        }
    }

    internal sealed class NorravikCaPinUpdateResult
    {
        public bool Success;
        public string Message;
    }
}
