using System;
using System.Globalization;
using System.IO;

namespace AutoBidShared
{
    /// <summary>
    /// The [Schedule] section of AutoBidService.ini (written by the service, read by the worker):
    /// SubmitHours=0 submits right after the bid file is made; any other value counts back from
    /// 00:00 of the deadline day. SignInTime is the time of day, on the deadline day, of the sign-in.
    /// </summary>
    public sealed class TaskScheduleSettings
    {
        public const string IniFileName = "AutoBidService.ini";
        public const int MinimumSignInTimeMinutes = 30;

        public TaskScheduleSettings()
        {
            SubmitHoursBeforeDeadline = 0;
            ClarificationDaysBeforeDeadline = 1;
            SignInTimeMinutes = MinimumSignInTimeMinutes;
        }

        public int SubmitHoursBeforeDeadline { get; set; }
        public int ClarificationDaysBeforeDeadline { get; set; }
        public int SignInTimeMinutes { get; set; }

        public static TaskScheduleSettings Load(string baseDir)
        {
            var settings = new TaskScheduleSettings();
            string iniPath = Path.Combine(baseDir ?? "", IniFileName);
            if (!File.Exists(iniPath)) return settings;

            bool hasSubmitHours = false;
            string section = "";
            foreach (string raw in File.ReadAllLines(iniPath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";", StringComparison.Ordinal) || line.StartsWith("#", StringComparison.Ordinal)) continue;
                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int idx = line.IndexOf('=');
                if (idx <= 0 || !string.Equals(section, "Schedule", StringComparison.OrdinalIgnoreCase)) continue;
                string key = line.Substring(0, idx).Trim();
                string value = line.Substring(idx + 1).Trim();
                int number;
                if (string.Equals(key, "SubmitHours", StringComparison.OrdinalIgnoreCase))
                {
                    if (int.TryParse(value, out number) && number >= 0 && number <= 365 * 24)
                    {
                        settings.SubmitHoursBeforeDeadline = number;
                        hasSubmitHours = true;
                    }
                }
                else if (string.Equals(key, "SubmitDays", StringComparison.OrdinalIgnoreCase) && !hasSubmitHours)
                {
                    if (int.TryParse(value, out number) && number >= 0 && number <= 365)
                        settings.SubmitHoursBeforeDeadline = number * 24;
                }
                else if (string.Equals(key, "ClarificationDays", StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(value, out number) && number >= 1 && number <= 365)
                    settings.ClarificationDaysBeforeDeadline = number;
                else if (string.Equals(key, "SignInTime", StringComparison.OrdinalIgnoreCase)
                    && TryParseTime(value, out number) && number >= MinimumSignInTimeMinutes)
                    settings.SignInTimeMinutes = number;
            }
            return settings;
        }

        public DateTime ResolveSubmitTime(DateTime deadline)
        {
            if (SubmitHoursBeforeDeadline <= 0) return DateTime.Now;
            return deadline.Date.AddHours(-SubmitHoursBeforeDeadline);
        }

        // The sign-in runs on the deadline day at SignInTime, which must lie between 00:30 and the deadline.
        public bool TryResolveSignInTime(DateTime deadline, out DateTime signInAt)
        {
            signInAt = deadline.Date.AddMinutes(SignInTimeMinutes);
            if (SignInTimeMinutes < MinimumSignInTimeMinutes || SignInTimeMinutes >= 24 * 60 || signInAt > deadline)
            {
                signInAt = DateTime.MinValue;
                return false;
            }
            return true;
        }

        public static string FormatTime(int minutes)
        {
            if (minutes < 0 || minutes >= 24 * 60) minutes = MinimumSignInTimeMinutes;
            return (minutes / 60).ToString("00", CultureInfo.InvariantCulture) + ":" + (minutes % 60).ToString("00", CultureInfo.InvariantCulture);
        }

        public static bool TryParseTime(string value, out int minutes)
        {
            minutes = 0;
            string[] parts = (value ?? "").Trim().Split(':');
            int hours, mins;
            if (parts.Length != 2 || parts[1].Length != 2
                || !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out hours)
                || !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out mins)
                || hours > 23 || mins > 59)
            {
                return false;
            }
            minutes = hours * 60 + mins;
            return true;
        }
    }
}
