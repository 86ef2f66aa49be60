using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using AutoBidShared;

namespace AutoBidService
{
    internal sealed class TaskScheduleUpdateResult
    {
        public bool Success;
        public string Message;
    }

    /// <summary>
    /// Owns the [Schedule] section of AutoBidService.ini: the service reads it into
    /// ServiceConfig, the worker through TaskScheduleSettings.Load when it plans follow-ups.
    /// </summary>
    internal sealed class TaskScheduleSettingsManager
    {
        internal const int MaximumSubmitHours = 365 * 24;
        internal const int MaximumClarificationDays = 365;

        private readonly string _baseDir;
        private readonly ServiceConfig _config;
        private readonly object _sync = new object();

        public TaskScheduleSettingsManager(string baseDir, ServiceConfig config)
        {
            if (config == null) throw new ArgumentNullException("config");
            _baseDir = baseDir;
            _config = config;
        }

        public int SubmitHoursBeforeDeadline
        {
            get { lock (_sync) return _config.SubmitHoursBeforeDeadline; }
        }

        public int ClarificationDaysBeforeDeadline
        {
            get { lock (_sync) return _config.ClarificationDaysBeforeDeadline; }
        }

        public int SignInTimeMinutes
        {
            get { lock (_sync) return _config.SignInTimeMinutes; }
        }

        public TaskScheduleUpdateResult Set(int submitHours, int clarificationDays, string signInTime)
        {
            if (submitHours < 0 || submitHours > MaximumSubmitHours)
                return Failure("投标时间必须在截止日前 0 到 " + MaximumSubmitHours + " 小时之间。");
            if (clarificationDays < 1 || clarificationDays > MaximumClarificationDays)
                return Failure("澄清文件检查必须在截止日前 1 到 " + MaximumClarificationDays + " 天之间。");
            int signInMinutes;
            if (!TaskScheduleSettings.TryParseTime(signInTime, out signInMinutes))
                return Failure("签到时间格式无效，应为 HH:mm。");
            if (signInMinutes < TaskScheduleSettings.MinimumSignInTimeMinutes)
                return Failure("签到时间不能早于 " + TaskScheduleSettings.FormatTime(TaskScheduleSettings.MinimumSignInTimeMinutes) + "。");

            lock (_sync)
            {
                try
                {
                    WriteScheduleSection(Path.Combine(_baseDir, TaskScheduleSettings.IniFileName), new[]
                    {
                        new KeyValuePair<string, string>("SubmitHours", submitHours.ToString()),
                        new KeyValuePair<string, string>("ClarificationDays", clarificationDays.ToString()),
                        new KeyValuePair<string, string>("SignInTime", TaskScheduleSettings.FormatTime(signInMinutes))
                    });
                }
                catch (Exception ex)
                {
                    Logger.Error("Task schedule settings could not be saved.", ex);
                    return Failure("保存投标时间和签到时间失败，请检查 AutoBidService.ini 的写入权限。");
                }
                _config.SubmitHoursBeforeDeadline = submitHours;
                _config.ClarificationDaysBeforeDeadline = clarificationDays;
                _config.SignInTimeMinutes = signInMinutes;
            }
            return new TaskScheduleUpdateResult { Success = true, Message = "投标时间和签到时间已保存并生效。" };
        }

        /// <summary>Sets the keys in [Schedule], keeping every other line of the file as it is.</summary>
        private static void WriteScheduleSection(string iniPath, KeyValuePair<string, string>[] values)
        {
            var lines = new List<string>(File.Exists(iniPath) ? File.ReadAllLines(iniPath) : new string[0]);
            var pending = new List<KeyValuePair<string, string>>(values);
            int sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), "Schedule", StringComparison.OrdinalIgnoreCase);
                    if (inSection) sectionEnd = i + 1;
                    continue;
                }
                if (!inSection) continue;
                if (line.Length > 0) sectionEnd = i + 1;
                int idx = line.IndexOf('=');
                if (idx <= 0 || line.StartsWith(";", StringComparison.Ordinal) || line.StartsWith("#", StringComparison.Ordinal)) continue;
                string key = line.Substring(0, idx).Trim();
                for (int k = 0; k < pending.Count; k++)
                {
                    if (string.Equals(pending[k].Key, key, StringComparison.OrdinalIgnoreCase))
                    {
                        lines[i] = pending[k].Key + "=" + pending[k].Value;
                        pending.RemoveAt(k);
                        break;
                    }
                }
            }
            if (sectionEnd < 0)
            {
                if (lines.Count > 0 && lines[lines.Count - 1].Trim().Length > 0) lines.Add("");
                lines.Add("[Schedule]");
                sectionEnd = lines.Count;
            }
            foreach (KeyValuePair<string, string> value in pending)
            {
                lines.Insert(sectionEnd++, value.Key + "=" + value.Value);
            }

            string temp = iniPath + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllLines(temp, lines.ToArray(), new UTF8Encoding(false));
            if (File.Exists(iniPath)) File.Replace(temp, iniPath, null);
            else File.Move(temp, iniPath);
        }

        private static TaskScheduleUpdateResult Failure(string message)
        {
            return new TaskScheduleUpdateResult { Success = false, Message = message };
        }
    }
}
