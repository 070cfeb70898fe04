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
            return string.Format(API_URL, environment);
        }

        public static string GenerateSignalrUrl(string environment)
        {
            return string.Format(SIGNALR_URL, environment);
        }

        public static string GenerateFileUploadsUrl(string environment)
        {
            return string.Format(FILE_UPLOADS_URL, environment);
        }

        public static bool IsDebug()
        {
            return debug;
        }
    }
}
