/*
 * Builds the web server addresses from an environment variable chosen by development mode, which
 * is read again on each access of webHost.
 */
using System;

namespace Data.Json
{
    public static class WebConfig
    {
        private const string DefaultHost = "http://localhost:8080/";

        public static bool isDevelopmentMode { get; private set; }
        public static string webHost { get { return GetHost(isDevelopmentMode ? "TELDELIX_WEB_HOST_DEV" : "TELDELIX_WEB_HOST"); } }
        public static string webHostAPI { get { return webHost + "api/"; } }

        public static void SetDevelopmentMode(bool developmentMode)
        {
            isDevelopmentMode = developmentMode;
        }

        private static string GetHost(string setting)
        {
            string host = Environment.GetEnvironmentVariable(setting);
            if (string.IsNullOrWhiteSpace(host))
            {
                host = DefaultHost;
            }
            host = host.Trim();
            // A blank or missing variable gives the default host; the value is trimmed and given a
            // trailing slash so that api/ can be appended directly.
            return host.EndsWith("/") ? host : host + "/";
        }
    }
}
