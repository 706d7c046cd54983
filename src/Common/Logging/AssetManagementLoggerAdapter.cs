using ElteLix.AssetManagement.Library.Logging;
using System;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Logging
{
    /// <summary>
    /// This class adapts the MpsAgentLogger to the AssetManagement ILogger interface.
    /// </summary>
    /// <remarks>
    /// Asset Management API always logs to the "Application" (EventLog) log. This class enables the MpsAgent to 
    /// configure asset logging to a new SourceName source log.
    /// </remarks>
    internal sealed class AssetManagementLoggerAdapter : AssetManagement.Library.Logging.ILogger
    {
        /// <summary>
        /// The source name must be non-empty; it is stored for callers but every call below goes to
        /// the shared Logger regardless of it.
        /// </summary>
        public AssetManagementLoggerAdapter(string sourceName)
        {
            if (string.IsNullOrEmpty(sourceName))
            {
                throw new ArgumentException("sourceName cannot be empty");
            }
            SourceName = sourceName;
        }

        public void LogVerbose(string messageFormat, params object[] args)
        {
            Logger.LogVerbose(messageFormat, args);
        }

        public void Log(string messageFormat, params object[] args)
        {
            Logger.Log(messageFormat, args);
        }

        public void LogError(Exception exception, string messageFormat, params object[] args)
        {
            Logger.LogError(exception, messageFormat, args);
        }

        public void LogError(string messageFormat, params object[] args)
        {
            Logger.LogError(messageFormat, args);
        }

        public bool IncludeVerbose
        {
            get
            {
                return Logger.IncludeVerbose;
            }

            // Assignments are ignored on purpose, so setting this property has no effect and the
            // getter always reflects Logger.IncludeVerbose.
            set
            {
                // not used. Logger.IncludeVerbose is read from configuration.
            }
        }

        public string SourceName { get; }
    }
}
