using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AutoBidLauncher
{
    /// <summary>Remembers, per company and per Windows user, that the soft-lock reminder is not to be shown again.</summary>
    internal sealed class SoftLockReminderPreferences
    {
        private readonly string _path;
        private readonly object _sync = new object();

        public SoftLockReminderPreferences()
            : this(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "AutoBid", "launcher", "softlock-reminder-suppressed.txt"))
        {
        }

        internal SoftLockReminderPreferences(string path)
        {
            _path = path;
        }

        public bool IsSuppressed(string companyName)
        {
            string company = (companyName ?? "").Trim();
            if (company.Length == 0)
            {
                return false;
            }
            lock (_sync)
            {
                return ReadCompanies().Contains(company);
            }
        }

        public void Suppress(string companyName)
        {
            string company = (companyName ?? "").Trim();
            if (company.Length == 0)
            {
                return;
            }
            lock (_sync)
            {
                try
                {
                    HashSet<string> companies = ReadCompanies();
                    if (!companies.Add(company))
                    {
                        return;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(_path));
                    string temporary = _path + ".tmp";
                    File.WriteAllLines(temporary, companies, new UTF8Encoding(false));
                    if (File.Exists(_path))
                    {
                        File.Delete(_path);
                    }
                    File.Move(temporary, _path);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        private HashSet<string> ReadCompanies()
        {
            HashSet<string> companies = new HashSet<string>(StringComparer.Ordinal);
            try
            {
                if (File.Exists(_path))
                {
                    foreach (string line in File.ReadAllLines(_path, Encoding.UTF8))
                    {
                        if (line.Trim().Length > 0)
                        {
                            companies.Add(line.Trim());
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return companies;
        }
    }
}
