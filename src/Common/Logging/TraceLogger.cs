using System.Diagnostics;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Logging
{
    /// <summary>
    ///     Specific logger that routes messages to Debug output as supported by Visual Studio
    /// </summary>
    public sealed class TraceLogger : FormattedLogger
    {
        /// <summary>
        ///     Constructor for Trace logging. Note that verbose by default is set to false
        /// </summary>
        /// <param name="sourceName"> Name of the source. </param>
        public TraceLogger(string sourceName)
        {
            // Verbose stays off unless the two-argument constructor is used.
            SourceName = sourceName;
            IncludeVerbose = false;
        }

        public TraceLogger(string sourceName, bool includeVerbose)
        {
            SourceName = sourceName;
            IncludeVerbose = includeVerbose;
        }


        /// <summary>
        ///     Appends information about the caller into the message and passes it to the Trace (Debug) interface for emitting the
        ///     message. Note that by default, the emitted messages are configured to not be terminated by a carriage
        ///     return/linefeed
        /// </summary>
        /// <param name="messageType"> The type of message to log. </param>
        /// <param name="message">     Text of the message. </param>
        /// <seealso
        ///     cref="M:ElteLix.ManagedPrintServices.Client.Agent.Common.Logging.FormattedLogger.Log(ElteLix.ManagedPrintServices.Client.Agent.Common.Logging.FormattedLogger.MessageType,System.String)" />
        protected override void Log(MessageType messageType, string message)
        {
            // WriteLine ends each entry with a line break, unlike the summary above states.
            Trace.WriteLine(message);
        }
    }
}
