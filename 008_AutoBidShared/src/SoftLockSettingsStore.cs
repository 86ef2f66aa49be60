using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;

namespace AutoBidShared
{
    /// <summary>The ROCKEY2 soft lock saved for one company and its validity period.</summary>
    public sealed class SoftLockSetting
    {
        public string CompanyName { get; set; }
        public string SoftCode { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime ValidUntil { get; set; }
        public DateTime SavedAt { get; set; }

        // missing / not_yet_valid / valid / expired
        public string GetState(DateTime now)
        {
            if (string.IsNullOrWhiteSpace(SoftCode)) return "missing";
            if (now < ValidFrom) return "not_yet_valid";
            if (now >= ValidUntil) return "expired";
            return "valid";
        }
    }

    /// <summary>Soft locks per company in &lt;data&gt;/softlock.state (JSON, written atomically).</summary>
    public sealed class SoftLockSettingsStore
    {
        public const string StoreFileName = "softlock.state";
        public const string TimestampFormat = "yyyyMMddHHmmss";
        private static readonly object Sync = new object();
        private readonly string _path;

        public SoftLockSettingsStore(string dataDirectory)
        {
            if (string.IsNullOrWhiteSpace(dataDirectory))
            {
                throw new ArgumentException("Data directory is required.", "dataDirectory");
            }
            _path = Path.Combine(Path.GetFullPath(dataDirectory), StoreFileName);
        }

        public static string FormatTimestamp(DateTime value)
        {
            return value.ToString(TimestampFormat, CultureInfo.InvariantCulture);
        }

        public static bool TryParseTimestamp(string value, out DateTime result)
        {
            return DateTime.TryParseExact((value ?? "").Trim(), TimestampFormat, CultureInfo.InvariantCulture,
                DateTimeStyles.None, out result);
        }

        public SoftLockSetting Find(string companyName)
        {
            string key = (companyName ?? "").Trim();
            if (key.Length == 0) return null;
            lock (Sync)
            {
                Dictionary<string, object> row;
                if (!ReadAll().TryGetValue(key, out row)) return null;
                DateTime from, until, saved;
                TryParseTimestamp(Convert.ToString(Get(row, "ValidFrom")), out from);
                TryParseTimestamp(Convert.ToString(Get(row, "ValidUntil")), out until);
                TryParseTimestamp(Convert.ToString(Get(row, "SavedAt")), out saved);
                return new SoftLockSetting
                {
                    CompanyName = key,
                    SoftCode = Convert.ToString(Get(row, "SoftCode")) ?? "",
                    ValidFrom = from,
                    ValidUntil = until,
                    SavedAt = saved
                };
            }
        }

        public void Save(SoftLockSetting setting)
        {
            if (setting == null || string.IsNullOrWhiteSpace(setting.CompanyName))
            {
                throw new ArgumentException("Company name is required.", "setting");
            }
            lock (Sync)
            {
                Dictionary<string, Dictionary<string, object>> all = ReadAll();
                all[setting.CompanyName.Trim()] = new Dictionary<string, object>
                {
                    { "SoftCode", (setting.SoftCode ?? "").Trim() },
                    { "ValidFrom", FormatTimestamp(setting.ValidFrom) },
                    { "ValidUntil", FormatTimestamp(setting.ValidUntil) },
                    { "SavedAt", FormatTimestamp(setting.SavedAt) }
                };
                string directory = Path.GetDirectoryName(_path);
                Directory.CreateDirectory(directory);
                string temp = _path + "." + Guid.NewGuid().ToString("N") + ".tmp";
                File.WriteAllText(temp, new JavaScriptSerializer().Serialize(
                    new Dictionary<string, object> { { "Version", 1 }, { "Locks", all } }), new UTF8Encoding(false));
                if (File.Exists(_path)) File.Replace(temp, _path, null);
                else File.Move(temp, _path);
            }
        }

        private Dictionary<string, Dictionary<string, object>> ReadAll()
        {
            var result = new Dictionary<string, Dictionary<string, object>>(StringComparer.Ordinal);
            if (!File.Exists(_path)) return result;
            var root = new JavaScriptSerializer().DeserializeObject(File.ReadAllText(_path, Encoding.UTF8)) as Dictionary<string, object>;
            var locks = root == null ? null : Get(root, "Locks") as Dictionary<string, object>;
            if (locks == null) return result;
            foreach (KeyValuePair<string, object> entry in locks)
            {
                var row = entry.Value as Dictionary<string, object>;
                if (row != null) result[entry.Key] = row;
            }
            return result;
        }

        private static object Get(Dictionary<string, object> row, string key)
        {
            object value;
            return row.TryGetValue(key, out value) ? value : null;
        }
    }
}
