// Stand-in for the maker's ElteLix.AssetManagement library (not available): the logger that the
// library writes through, which the agent points at its own logging.
namespace ElteLix.AssetManagement.Library.Logging
{
    using System;

    public interface ILogger
    {
        bool IncludeVerbose { get; set; }

        string SourceName { get; }

        void LogError(string messageFormat, params object[] args);

        void LogError(Exception exception, string messageFormat, params object[] args);

        void Log(string messageFormat, params object[] args);

        void LogVerbose(string messageFormat, params object[] args);
    }

    public static class Logger
    {
        private static ILogger current;

        public static void SetLogger(ILogger logger)
        {
            current = logger;
        }

        internal static void Log(string messageFormat, params object[] args) => current?.Log(messageFormat, args);
    }
}
