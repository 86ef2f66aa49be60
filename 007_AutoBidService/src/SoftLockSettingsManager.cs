using System;
using AutoBidShared;

namespace AutoBidService
{
    internal sealed class SoftLockSettingsUpdateResult
    {
        public bool Success;
        public string Message;
    }

    /// <summary>
    /// Keeps the soft lock (ROCKEY2 tender lock) the launcher read for the signed-in
    /// company, with its validity period, in the data folder's soft-lock store.
    /// </summary>
    internal sealed class SoftLockSettingsManager
    {
        internal const int MaximumSoftCodeLength = 128;

        private readonly SoftLockSettingsStore _store;

        public SoftLockSettingsManager(string dataDirectory)
        {
            _store = new SoftLockSettingsStore(dataDirectory);
        }

        public SoftLockSetting Find(string companyName)
        {
            return _store.Find(companyName);
        }

        public SoftLockSettingsUpdateResult Save(string authenticatedCompanyName, string softLockCompanyName,
            string softLockCode, string validFrom, string validUntil, DateTime now)
        {
            string company = (authenticatedCompanyName ?? "").Trim();
            string lockCompany = (softLockCompanyName ?? "").Trim();
            string code = (softLockCode ?? "").Trim();
            if (company.Length == 0)
                return Failure("当前登录公司未知，无法保存品茗软件锁。");
            if (code.Length == 0 || code.Length > MaximumSoftCodeLength)
                return Failure("品茗软件锁号无效。");
            if (!string.Equals(company, lockCompany, StringComparison.Ordinal))
                return Failure("品茗软件锁所属公司（" + lockCompany + "）与当前登录公司不一致。");
            DateTime from, until;
            if (!SoftLockSettingsStore.TryParseTimestamp(validFrom, out from) || !SoftLockSettingsStore.TryParseTimestamp(validUntil, out until))
                return Failure("品茗软件锁有效期格式无效。");
            if (until <= from)
                return Failure("品茗软件锁有效期结束时间必须晚于开始时间。");

            try
            {
                _store.Save(new SoftLockSetting
                {
                    CompanyName = company,
                    SoftCode = code,
                    ValidFrom = from,
                    ValidUntil = until,
                    SavedAt = now
                });
            }
            catch (Exception ex)
            {
                Logger.Error("Soft-lock settings could not be saved.", ex);
                return Failure("保存品茗软件锁失败，请检查 AutoBid 公共数据目录权限。");
            }
            return new SoftLockSettingsUpdateResult { Success = true, Message = "品茗软件锁信息已保存。" };
        }

        private static SoftLockSettingsUpdateResult Failure(string message)
        {
            return new SoftLockSettingsUpdateResult { Success = false, Message = message };
        }
    }
}
