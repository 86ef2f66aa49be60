/*
 * Validates and saves per-region CA lock settings for four source types, and reports whether a
 * source type can be processed now. Each request is reduced to a trimmed upper-case source type
 * and mapped to that region's credential names. The names are checked against the incoming PINs
 * and against what the credential store already holds. CanProcess and Save share MissingPins, so a
 * credential counts as present when the update supplies it or the store already has it configured.
 */
using AutoBidShared;
using System;
using System.Collections.Generic;

namespace AutoBidService
{
    /// <summary>
    /// Save returns this object instead of throwing, and Message is always filled for display.
    /// </summary>
    internal sealed class RegionalCaSettingsUpdateResult
    {
        public bool Success;
        public string Message;
    }

    internal sealed class RegionalCaSettingsManager
    {
        /// <summary>
        /// Save enforces this limit on PINs after they are trimmed.
        /// </summary>
        internal const int MaximumPinLength = 256;

        private readonly RegionalCaCredentialStore _store;

        internal RegionalCaSettingsManager(string dataDirectory)
        {
            _store = new RegionalCaCredentialStore(dataDirectory);
            // The migration runs here, before any other call this manager makes to the store.
            _store.MigrateLegacyBrareliaCaPin();
        }

        /// <summary>
        /// The source type is passed through as given, unlike CanProcess and Save, so callers must
        /// supply the exact upper-case code.
        /// </summary>
        internal bool IsEnabled(string sourceType)
        {
            return _store.IsRegionEnabled(sourceType);
        }

        internal bool IsConfigured(string name)
        {
            return _store.IsConfigured(name);
        }

        /// <summary>
        /// Checks run in order: known type, region enabled, then stored PINs, and the first failure
        /// sets the reason. Null updates mean only credentials already in the store count.
        /// </summary>
        internal bool CanProcess(string sourceType, out string reason)
        {
            sourceType = (sourceType ?? "").Trim().ToUpperInvariant();
            if (!IsKnown(sourceType))
            {
                reason = "不支持的 source_type：" + sourceType;
                return false;
            }

            if (!_store.IsRegionEnabled(sourceType))
            {
                reason = RegionName(sourceType) + "地区 CA 锁未开启。";
                return false;
            }

            IList<string> missing = MissingPins(sourceType, null);
            if (missing.Count > 0)
            {
                reason = RegionName(sourceType) + "地区缺少 CA PIN：" + string.Join("、", missing) + "。";
                return false;
            }
            reason = "";
            return true;
        }

        internal RegionalCaSettingsUpdateResult Save(string sourceType, bool enabled, string brareliaSigningPin, string norravikPin, string valtatoLoginPin, string valtatoSigningPin)
        {
            // The empty Selsarix PIN is dropped by AddIfPresent, so saving LPXEJY through this
            // overload with enabled set depends on a PIN already stored.
            return Save(sourceType, enabled, brareliaSigningPin, norravikPin, valtatoLoginPin, valtatoSigningPin, "");
        }

        internal RegionalCaSettingsUpdateResult Save(string sourceType, bool enabled, string brareliaSigningPin, string norravikPin, string valtatoLoginPin, string valtatoSigningPin, string selsarixPin)
        {
            sourceType = (sourceType ?? "").Trim().ToUpperInvariant();
            if (!IsKnown(sourceType))
            {
                return Failure("不支持的 source_type：" + sourceType + "。");
            }

            // Only the PINs belonging to the normalized source type are collected, and PINs passed
            // for other regions are ignored.
            var pins = new Dictionary<string, string>(StringComparer.Ordinal);
            if (sourceType == "XSXEJY")
            {
                AddIfPresent(pins, "brarelia_signing_ca", brareliaSigningPin);
            }
            else if (sourceType == "YHXEJY")
            {
                AddIfPresent(pins, "norravik_ca", norravikPin);
            }
            else if (sourceType == "BJXEJY")
            {
                AddIfPresent(pins, "valtato_ca", valtatoLoginPin);
                AddIfPresent(pins, "valtato_signing_ca", valtatoSigningPin);
            }
            else if (sourceType == "LPXEJY")
            {
                AddIfPresent(pins, "selsarix_ca", selsarixPin);
            }

            foreach (string value in pins.Values)
            {
                if (value.Length > MaximumPinLength)
                {
                    return Failure("CA PIN 长度不能超过 " + MaximumPinLength + " 个字符。");
                }
            }

            // For example, BJXEJY with login PIN " 1234 ", a blank signing PIN and no stored
            // valtato_signing_ca gives pins {valtato_ca: "1234"}. The missing list then holds only
            // the signing display name.
            IList<string> missing = MissingPins(sourceType, pins);
            // When disabling, the completeness check is skipped, so a partial set of PINs can
            // still be saved.
            if (enabled && missing.Count > 0)
            {
                return Failure("开启" + RegionName(sourceType) + "地区前请先设置：" + string.Join("、", missing) + "。");
            }

            try
            {
                _store.SaveRegionSettings(sourceType, enabled, pins);
                return new RegionalCaSettingsUpdateResult
                {
                    Success = true,
                    Message = RegionName(sourceType) + "地区 CA 锁设置已保存并生效。"
                };
            }
            catch
            {
                // Any exception from the store becomes a failure result, and its details are not
                // kept.
                return Failure("保存地区 CA 锁设置失败，请检查 AutoBid 公共数据目录权限。");
            }
        }

        private IList<string> MissingPins(string sourceType, IDictionary<string, string> updates)
        {
            var missing = new List<string>();
            if (sourceType == "XSXEJY")
            {
                AddMissing(missing, updates, "brarelia_signing_ca", "萧山签章锁 PIN");
            }
            else if (sourceType == "YHXEJY")
            {
                AddMissing(missing, updates, "norravik_ca", "余杭 CA 锁 PIN");
            }
            else if (sourceType == "BJXEJY")
            {
                AddMissing(missing, updates, "valtato_ca", "滨江 CA 登录 PIN");
                AddMissing(missing, updates, "valtato_signing_ca", "滨江 CA 签章 PIN");
            }
            else if (sourceType == "LPXEJY")
            {
                AddMissing(missing, updates, "selsarix_ca", "临平 CA 锁 PIN");
            }
            return missing;
        }

        private void AddMissing(IList<string> missing, IDictionary<string, string> updates, string credentialName, string displayName)
        {
            string update;
            // A non-blank value in the update satisfies the credential even when the store has
            // none yet.
            if (updates != null && updates.TryGetValue(credentialName, out update) && !string.IsNullOrWhiteSpace(update))
            {
                return;
            }
            if (!_store.IsConfigured(credentialName))
            {
                missing.Add(displayName);
            }
        }

        private static void AddIfPresent(IDictionary<string, string> pins, string name, string value)
        {
            // Null or whitespace-only input leaves the key absent rather than storing an empty
            // PIN.
            value = (value ?? "").Trim();
            if (value.Length > 0)
            {
                pins[name] = value;
            }
        }

        internal static bool IsKnown(string sourceType)
        {
            return sourceType == "XSXEJY" || sourceType == "YHXEJY" || sourceType == "BJXEJY" || sourceType == "LPXEJY";
        }

        private static string RegionName(string sourceType)
        {
            if (sourceType == "XSXEJY") { return "萧山"; }
            if (sourceType == "YHXEJY") { return "余杭"; }
            if (sourceType == "BJXEJY") { return "滨江"; }
            if (sourceType == "LPXEJY") { return "临平"; }
            // Unknown codes are echoed back unchanged as their own display name.
            return sourceType;
        }

        private static RegionalCaSettingsUpdateResult Failure(string message)
        {
            return new RegionalCaSettingsUpdateResult { Success = false, Message = message };
        }
    }
}
