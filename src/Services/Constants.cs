/*
 * Builds the API, file-upload and SignalR base URLs by putting an environment name into the {0}
 * slot of a URL template. When QUATATIX_SERVER is set, the template comes from that server;
 * otherwise the fixed live templates are used.
 */
using System;

namespace QuataTix.Services
{
    class Constants
    {
        private const bool debug = false;

        public const string API_URL = "https://{0}.live-host.example:5001/api/";
        public const string FILE_UPLOADS_URL = "https://{0}.live-host.example/uploads/";
        public const string SIGNALR_URL = "https://{0}.live-host.example:5001/chatHub";

        public const string TEST_API_URL = "https://{0}.test-host.example:5001/api/";
        public const string TEST_FILE_UPLOADS_URL = "https://{0}.test-host.example/uploads/";
        public const string TEST_SIGNALR_URL = "https://{0}.test-host.example:5001/chatHub";

        public static string GenerateApiUrl(string environment)
        {
            // With no override, an environment of acme fills the host part of API_URL, and callers
            // then append a route such as clients.
            return string.Format(ServerUrl("api/") ?? API_URL, environment);
        }

        public static string GenerateSignalrUrl(string environment)
        {
            return string.Format(ServerUrl("chatHub") ?? SIGNALR_URL, environment);
        }

        public static string GenerateFileUploadsUrl(string environment)
        {
            return string.Format(ServerUrl("uploads/") ?? FILE_UPLOADS_URL, environment);
        }

        // The QUATATIX_SERVER setting (e.g. http://127.0.0.1:5080) points every URL at that server: {server}/{environment}/...
        private static string ServerUrl(string path)
        {
            var server = Environment.GetEnvironmentVariable("QUATATIX_SERVER");
            // Trailing slashes are trimmed so that a server value ending in / still gives a single
            // slash before {0}. Null tells the caller's ?? to fall back to the fixed template.
            return string.IsNullOrEmpty(server) ? null : server.TrimEnd('/') + "/{0}/" + path;
        }

        public static bool IsDebug()
        {
            return debug;
        }
    }
}
