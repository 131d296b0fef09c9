/*
 * Appends timestamped lines to a log file beside the executing assembly, named by the LogFileName
 * setting, and drops any message below the LogLevel setting. Reading the whole file and emptying
 * it take the same lock as appending, so within the process none of the three overlaps another.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace EvsaBex.MessageServices.BusinessClasses
{
    internal static class Log
    {
        // The three service timers write from their own threads
        private static readonly object logLock = new object();

        private static string GetLogFilePath()
        {
            string installFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return Path.Combine(installFolder, ConfigurationManager.AppSettings["LogFileName"]);
        }

        private static LogLevel GetLogLevel()
        {
            LogLevel logLevel;
            // A missing setting or a value that does not parse as a LogLevel falls back to Normal.
            if (!Enum.TryParse(ConfigurationManager.AppSettings["LogLevel"], out logLevel))
            {
                logLevel = LogLevel.Normal;
            }
            return logLevel;
        }

        internal static void Write(string message, LogLevel level)
        {
            // Levels compare by their underlying numbers, so only messages at or above the
            // configured level are written.
            if (level < GetLogLevel())
                return;

            lock (logLock)
            {
                File.AppendAllText(GetLogFilePath(), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
        }

        internal static string GetLogFileText()
        {
            lock (logLock)
            {
                string logFile = GetLogFilePath();
                return File.Exists(logFile) ? File.ReadAllText(logFile) : string.Empty;
            }
        }

        internal static void TruncateLogFile()
        {
            lock (logLock)
            {
                File.WriteAllText(GetLogFilePath(), string.Empty);
            }
        }
    }
}
