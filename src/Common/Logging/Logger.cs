using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using ElteLix.AssetManagement.Collectors;
using ElteLix.ManagedPrintServices.Client.Agent.Common.AgentConfiguration;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Logging
{
    /// <summary>
    /// Static front that fans every call out to each registered logger; nothing is written until
    /// one of the Initialize methods sets SourceName.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        ///     Indicates the global setting for whether or not to include verbose messages
        /// </summary>
        private static bool _includeVerbose;

        /// <summary>
        ///     These are all the modules that we support logging including things like Event logging,
        ///     file logging and console (Trace::Log) logging
        /// </summary>
        private static readonly List<ILogger> Loggers = new List<ILogger>();
        /// <summary>
        /// Guards initialization, the verbose flag push and snapshots; the Log methods iterate
        /// Loggers without taking it.
        /// </summary>
        private static readonly object LockObj = new object();

        #region Initialization methods

        /// <summary>
        ///     This method add the various instances to our loggers list.
        /// </summary>
        /// <param name="logger">  </param>
        private static void AddLogger(ILogger logger)
        {
            if (logger == null)
                throw new ArgumentNullException(nameof(logger));

            Loggers.Add(logger);
        }

        /// <summary>
        ///     Checks if logger was already initialized and throwing an exception on reinitialization.
        /// </summary>
        private static void ThrowOnReinitialization()
        {
            // SourceName being non-null is the sole marker of completed initialization.
            if (SourceName != null)
                throw new InvalidOperationException("Logging cannot be re-initialized");
        }

        /// <summary>
        ///     Gets the name of the source.
        /// </summary>
        /// <value> The name of the source. </value>
        public static string SourceName { get; private set; }

        public static void InitializeDefaultLogging(string sourceName)
        {
            lock (LockObj)
            {
                ThrowOnReinitialization(); // cannot initialize more than once

                try
                {
                    AgentConfiguration.LoggingConfiguration loggingConfiguration =
                        AgentConfiguration.AgentConfiguration.Instance.Logging;
                    // Set before the loggers exist, so the setter only stores the flag; each
                    // logger gets the value through its constructor.
                    IncludeVerbose = loggingConfiguration.IncludeVerbose;

                    if (loggingConfiguration.UseTraceLog)
                        AddLogger(new TraceLogger(sourceName, includeVerbose: IncludeVerbose));

                    if (loggingConfiguration.UseFileLog)
                    {
                        AddLogger(
                            new FileLogger(sourceName, AgentConfiguration.AgentConfiguration.Instance.Product
                                    .DiagnosticsPath,
                                IncludeVerbose,
                                autoFlush: true,
                                maxFileSizeInBytes: loggingConfiguration.MaxLogFileSizeInMb * 1024L * 1024L));
                    }
                }
                catch (Exception ex)
                {
                    // Drops any logger added before the failure so the fallback trace logger is
                    // the only one.
                    Loggers.Clear();
                    AddLogger(new TraceLogger(sourceName, includeVerbose: true));
                    // Must be set before LogError, since the static Log methods return early while
                    // SourceName is null.
                    SourceName = sourceName ?? "";
                    LogError(ex,
                        "[Logger.InitializeDefaultLogging] Failed to get Agent Configuration. Resorting to trace logging.");
                    // Product information and configuration would read the failing configuration again.
                    return;
                }

                SourceName = sourceName ?? "";
                // Runs after SourceName is set so these lines are not dropped by the null check.
                LogProductInformation();
                LogConfiguration();
            }
        }

        /// <summary>
        /// Needs no agent configuration; the file logger is always added and the trace logger only
        /// on request.
        /// </summary>
        public static void InitializeUpdaterLogging(string sourceName, string logFolder, bool includeVerbose = true,
            bool useTraceLog = false, int logFileSizeInMb = 128)
        {
            lock (LockObj)
            {
                ThrowOnReinitialization(); // cannot initialize more than once

                if (useTraceLog)
                    AddLogger(new TraceLogger(sourceName, includeVerbose: includeVerbose));

                AddLogger(
                    new FileLogger(sourceName, logFolder, includeVerbose,
                        autoFlush: true,
                        maxFileSizeInBytes: logFileSizeInMb * 1024L * 1024L));
                SourceName = sourceName ?? "";
            }
        }

        /// <summary>
        ///     Initializes the default logging and additional Asset Management logging in FileLogger format.
        /// </summary>
        /// <param name="sourceName"> </param>
        public static void InitializeDefaultLoggingWithAssetManagement(string sourceName)
        {
            InitializeDefaultLogging(sourceName);
            
            // Called outside the lock, after default logging is fully set up.
            ElteLix.AssetManagement.Library.Logging.Logger.SetLogger(
                new AssetManagementLoggerAdapter(sourceName));
        }

        #endregion

        #region Accessors/Mutators/Properties

        /// <summary>
        ///     Gets/sets the include verbose used globally by the logger to determine whether or not we
        ///     emit additional (verbose/detail) messages
        /// </summary>
        /// <value> true if include verbose, otherwise false. </value>
        /// <param name="value"> true to enable verbose; false to disable. </param>
        public static bool IncludeVerbose
        {
            get => _includeVerbose;
            set
            {
                _includeVerbose = value;
                lock (LockObj)
                {
                    // Pushes the new flag to every registered logger so the global setting and
                    // each logger stay in step.
                    Loggers.ForEach(logger => logger.IncludeVerbose = _includeVerbose);
                }
            }
        }

        public static ILogger[] GetLoggers()
        {
            // Callers get a snapshot array; changing it does not touch the registered list.
            lock (LockObj) //make copy so list may change without concurrency issues
            {
                return Loggers.ToArray();
            }
        }

        #endregion

        #region Methods

        public static void LogError(string messageFormat, params object[] args)
        {
            // Calls made before initialization are silently dropped.
            if(SourceName == null) return;
            foreach (ILogger logger in Loggers)
            {
                logger.LogError(messageFormat, args);
            }
        }

        public static void LogError(Exception exception, string messageFormat = null,
            params object[] args)
        {
            if(SourceName == null) return;
            foreach (ILogger logger in Loggers)
            {
                logger.LogError(exception, messageFormat, args);
            }
        }

        public static void Log(string messageFormat, params object[] args)
        {
            if(SourceName == null) return;
            
            foreach (ILogger logger in Loggers)
            {
                logger.Log(messageFormat, args);
            }
        }

        public static void LogVerbose(string messageFormat, params object[] args)
        {
            if(SourceName == null) return; 
            
            foreach (ILogger logger in Loggers)
            {
                logger.LogVerbose(messageFormat, args);
            }
        }

        private static void LogConfiguration()
        {
            AgentConfiguration.AgentConfiguration.Instance.LogConfiguration();
        }

        private static void LogProductInformation()
        {
            string entryAssemblyLocation = Assembly.GetEntryAssembly()?.Location;
            
            // Entry assembly is null when hosted from unmanaged code, and Location is empty for
            // assemblies loaded from bytes; then nothing is logged.
            if (string.IsNullOrEmpty(entryAssemblyLocation))
                return;

            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(entryAssemblyLocation);
            FileVersionInfo assetManagementVersionInfo =
                FileVersionInfo.GetVersionInfo(typeof(AssetDataNames).Assembly.Location);

            Log(
                "Product information: Name = '{0}', Description = '{1}', " +
                "Product Version = '{2}', File Version = '{3}', " +
                "AssetManagement File Version = '{4}'.",
                versionInfo.ProductName,
                versionInfo.Comments,
                AgentConfiguration.AgentConfiguration.Instance.Product.Version,
                versionInfo.FileVersion,
                assetManagementVersionInfo.FileVersion);
        }

        #endregion
    }
}
