using System;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Logging
{
    /// <summary>
    /// Simple, static Logger interface
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Gets or sets a value indicating whether to include verbose logging.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [include verbose]; otherwise, <c>false</c>.
        /// </value>
        bool IncludeVerbose { get; set; }

        /// <summary>
        /// Gets the name of the source.
        /// </summary>
        /// <value>
        /// The name of the source.
        /// </value>
        string SourceName { get; }
            
        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="messageFormat">The message format.</param>
        /// <param name="args">The args.</param>
        void LogError(string messageFormat, params object[] args);

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="messageFormat">The message format.</param>
        /// <param name="args">The args.</param>
        void LogError(Exception exception, string messageFormat, params object[] args);

        /// <summary>
        /// Logs the specified message.
        /// </summary>
        /// <param name="messageFormat">The message format.</param>
        /// <param name="args">The args.</param>
        void Log(string messageFormat, params object[] args);

        /// <summary>
        /// Logs verbose output, which will only be written to the log if <see cref="IncludeVerbose"/> is set.
        /// </summary>
        /// <param name="messageFormat">The message format.</param>
        /// <param name="args">The args.</param>
        void LogVerbose(string messageFormat, params object[] args);
    }
}
