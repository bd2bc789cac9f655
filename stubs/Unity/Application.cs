// Stand-in for UnityEngine.Application, Debug, LogType, Time, Screen and Caching (Unity engine, not available here).
using System;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Unity also has Assert (1), which this stub leaves out.
    /// </summary>
    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Func<bool> wantsToQuit;

        public static string version { get; private set; } = "1.0.0";
        /// <summary>
        /// Always false here; Unity gives true in the Editor or on mobile platforms.
        /// </summary>
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        public static int targetFrameRate { get; set; } = -1;

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("TELDELIX_DATA");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "uTeldelix");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void SetVersion(string value) => version = value;

        public static void Quit()
        {
            foreach (Delegate handler in wantsToQuit?.GetInvocationList() ?? new Delegate[0])
            {
                try
                {
                    if (!((Func<bool>)handler)())
                    {
                        return;
                    }
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
            Engine.isRunning = false;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try
            {
                logMessageReceived?.Invoke(condition, stackTrace, type);
                logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            }
            catch (Exception exception)
            {
                Console.WriteLine("[Error] Log handler failed: " + exception);
            }
        }
    }

    public static class Debug
    {
        [ThreadStatic] private static bool m_IsRaising;

        public static void Log(object message) => Write(message, LogType.Log);

        public static void LogWarning(object message) => Write(message, LogType.Warning);

        public static void LogError(object message) => Write(message, LogType.Error);

        public static void LogException(Exception exception)
        {
            Console.WriteLine("[Error] " + exception);
            Raise(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }

        private static void Write(object message, LogType type)
        {
            string condition = message?.ToString() ?? "Null";
            Console.WriteLine((type == LogType.Warning ? "[Warning] " : type == LogType.Log ? "" : "[Error] ") + condition);
            Raise(condition, new StackTrace(2, false).ToString(), type);
        }

        private static void Raise(string condition, string stackTrace, LogType type)
        {
            if (!m_IsRaising)
            {
                m_IsRaising = true;
                Application.RaiseLog(condition, stackTrace, type);
                m_IsRaising = false;
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; } = 1.0f / 60.0f;
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 here; Unity reports the real window or screen size.
        /// </summary>
        public static int width { get; } = 1920;
        public static int height { get; } = 1080;
    }

    public static class Caching
    {
        /// <summary>
        /// Clears nothing and always returns true here, unlike Unity, which empties the cache and
        /// can return false.
        /// </summary>
        public static bool ClearCache() => true;
    }
}
