/*
 * Writes timestamped log lines to a file only, under CommonApplicationData\AutoBid\logs. Init must
 * run first: until then, and after any file error, messages are dropped. The file name's date is
 * fixed when Init runs, so a run that passes midnight keeps writing to the first day's file. A
 * single stderr warning is printed when file logging is turned off.
 */
using System;
using System.IO;
using System.Text;

namespace AutoBidBrareliaCli
{
    internal static class Logger
    {
        private static readonly object LockObject = new object();
        private static string _logFile;
        private static bool _fileLoggingWarningWritten;

        public static void Init(string baseDir)
        {
            // Ensure common log directory exists.
            string pmsLogDir = Path.Combine(Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.CommonApplicationData), "AutoBid"), "logs");

            try
            {
                if (!Directory.Exists(pmsLogDir))
                {
                    Directory.CreateDirectory(pmsLogDir);
                }

                // The file name takes the yyyyMMdd stamp of the Init call, one file per day.
                _logFile = Path.Combine(pmsLogDir, "AutoBidBrareliaCli_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            }
            catch (Exception ex)
            {
                _logFile = null;
                WarnFileLoggingDisabled(ex);
            }
        }

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Warn(string message)
        {
            Write("WARN", message);
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        public static void Error(string message, Exception ex)
        {
            Write("ERROR", message, ex);
        }

        /// <summary>
        /// Line format is "yyyy-MM-dd HH:mm:ss.fff LEVEL message", and an exception follows as its
        /// own text block. The lock keeps lines from parallel callers from interleaving.
        /// </summary>
        private static void Write(string level, string message, Exception ex = null)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message;

            lock (LockObject)
            {
                if (!string.IsNullOrEmpty(_logFile))
                {
                    try
                    {
                        File.AppendAllText(_logFile, line + Environment.NewLine, Encoding.UTF8);
                        if (ex != null)
                        {
                            File.AppendAllText(_logFile, ex + Environment.NewLine, Encoding.UTF8);
                        }
                    }
                    catch (Exception fileEx)
                    {
                        // The first failed append turns file logging off for the rest of the
                        // process, and later messages are dropped silently.
                        _logFile = null;
                        WarnFileLoggingDisabled(fileEx);
                    }
                }
            }
        }

        /// <summary>
        /// The flag keeps the console warning to one per process, whether the failure came from
        /// Init or from Write.
        /// </summary>
        private static void WarnFileLoggingDisabled(Exception ex)
        {
            if (_fileLoggingWarningWritten)
            {
                return;
            }

            _fileLoggingWarningWritten = true;
            Console.Error.WriteLine("WARN AutoBidBrareliaCli file logging disabled: " + ex.Message);
        }
    }
}
