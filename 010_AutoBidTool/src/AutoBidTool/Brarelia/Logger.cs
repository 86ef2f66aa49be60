/*
 * Appends timestamped lines to a daily log file under the logs data folder. Init must run first;
 * until then Write silently drops every message. A single lock serializes the appends across
 * threads.
 */
using System;
using System.IO;
using System.Text;
using AutoBidShared;

namespace AutoBidTool.Brarelia {
    internal static class Logger {
        private static readonly object LockObject = new object();
        private static string _logFile;

        public static void Init(string baseDir) {
            string logDir = RuntimePaths.GetDataPath(baseDir, "logs");
            if (!Directory.Exists(logDir)) Directory.CreateDirectory(logDir);
            // The date in the file name is fixed when Init runs, so messages logged after midnight
            // keep going to that file until Init is called again.
            _logFile = Path.Combine(logDir, "AutoBidToolBrarelia_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
        }

        public static void Info(string message) {
            Write("INFO", message, null);
        }

        public static void Warn(string message) {
            Write("WARN", message, null);
        }

        public static void Error(string message) {
            Write("ERROR", message, null);
        }

        public static void Error(string message, Exception ex) {
            Write("ERROR", message, ex);
        }

        private static void Write(string level, string message, Exception ex) {
            // The timestamp is taken before the lock, so under contention the order of lines in
            // the file can differ from the order of their timestamps.
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message;
            lock (LockObject) {
                if (string.IsNullOrEmpty(_logFile)) return;
                File.AppendAllText(_logFile, line + Environment.NewLine, Encoding.UTF8);
                // The exception's ToString output, with message and stack trace, follows its
                // message line.
                if (ex != null) File.AppendAllText(_logFile, ex + Environment.NewLine, Encoding.UTF8);
            }
        }
    }
}
