using System;

using AutoBidShared;

namespace AutoBidService
{
    /// <summary>
    /// Owns the persistent credential used by the valtato_ca login flow.
    /// </summary>
    internal sealed class ValtatoCaSettingsManager
    {
        internal const int MaximumPinLength = 256;

        private readonly AutoBidShared.RegionalCaCredentialStore _store;

        public ValtatoCaSettingsManager(string dataDirectory)
        {
            _store = new AutoBidShared.RegionalCaCredentialStore(dataDirectory);
        }

        public bool IsConfigured
        {
            get { return _store.IsConfigured("valtato_ca"); }
        }

        public ValtatoCaPinUpdateResult SetPin(string pin)
        {
            string normalized = (pin ?? "").Trim();
            if (normalized.Length == 0)
                return Failure("请输入 valtato_ca PIN。");
            if (normalized.Length > MaximumPinLength)
                return Failure("valtato_ca PIN 长度不能超过 " + MaximumPinLength + " 个字符。");

            try
            {
                _store.SavePin("valtato_ca", normalized);
                return new ValtatoCaPinUpdateResult
                {
                    Success = true,
                    Message = "valtato_ca PIN 已永久保存并生效。"
                };
            }
            catch
            {
                return Failure("保存 valtato_ca PIN 失败，请检查 AutoBid 公共数据目录权限。");
            }
        }
        private static ValtatoCaPinUpdateResult Failure(string message)
        {
            return new ValtatoCaPinUpdateResult
            {
                Success = false,
                Message = message
            };
        }
    }

    internal sealed class ValtatoCaPinUpdateResult
    {
        public bool Success;
        public string Message;
    }
}
