/*
 * Hooks Unity's log event once and appends each logged exception, with a local timestamp and its
 * stack trace, to a file.
 */
using System;
using System.IO;
using UnityEngine;

namespace Systems
{
    /// <summary>
    /// Appends every logged exception to crash_log.txt in the persistent data folder
    /// </summary>
    public static class CrashReporter
    {
        private const string CrashLogFileName = "crash_log.txt";

        private static bool m_IsInitialized;

        public static void Initialize()
        {
            // The flag stops a second call from subscribing the handler again, which would write
            // every entry twice.
            if (m_IsInitialized)
                return;

            m_IsInitialized = true;
            Application.logMessageReceived += OnLogMessageReceived;
        }

        private static void OnLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            if (type != LogType.Exception)
                return;

            string entry = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {condition}{Environment.NewLine}{stackTrace}{Environment.NewLine}";
            try
            {
                File.AppendAllText(Path.Combine(Application.persistentDataPath, CrashLogFileName), entry);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // Only file access errors are caught. The warning is not an exception log, so it
                // does not re-enter this handler.
                Debug.LogWarning("Could not write the crash log: " + e.Message);
            }
        }
    }
}
