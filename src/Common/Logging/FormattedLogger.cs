using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Logging
{
    /// <summary>
    ///     Abstract Logger class that under the covers prepends a set amount of information about the
    ///     calling process and then attempts to the log the message
    /// </summary>
    /// <remarks>
    ///     Normally this wouldn't be thread-safe but to avoid deadlocks, the client of this class
    ///     must insure safe-access to method (ie encapsulated in a singleton for instance).
    /// </remarks>
    public abstract class FormattedLogger : ILogger
    {
        #region Protected

        #region Properties

        /// <summary>
        ///     Tells you how to prepend type information on the log message. Normally it is
        ///     lower cased like an enumeration value is by default without having to quote it.
        /// </summary>
        /// <seealso cref="FormattedLogger.MessageType" />
        protected enum MessageType
        {
            /// <summary>
            ///     Entry logged is an error
            /// </summary>
            Error,

            /// <summary>
            ///     Entry logged is an informational line
            /// </summary>
            Info,

            /// <summary>
            ///     Entry logged is verbose
            /// </summary>
            Verbose
        }

        #endregion

        #region Methods

        /// <summary>
        /// Receives a message that already carries the bracketed header built by FormatMessage;
        /// implementations only write it out.
        /// </summary>
        protected abstract void Log(MessageType messageType, string message);

        #endregion Methods

        #endregion Protected Members

        #region Accessors/Mutators/Properties

        /// <summary>
        ///     Set to true should you with to get verbose messaging emitted as well
        /// </summary>
        /// <value> true if include verbose, otherwise false. </value>
        /// <param name="value"> true to enable verbose; false to disable. </param>
        public bool IncludeVerbose { get; set; }

        /// <summary>
        ///     Gets or sets the name of the source.
        /// </summary>
        /// <value> The name of the source. </value>
        public string SourceName { get; protected set; }

        #endregion

        #region Methods

        /// <summary>
        ///     Formats a message with the given format/args.
        /// </summary>
        /// <param name="messageType">  Type of the message. </param>
        /// <param name="messageFormat"> The message format. </param>
        /// <param name="args">          A variable-length parameters list containing arguments. </param>
        /// <returns> The given data converted to a String. </returns>
        private string FormatMessage(MessageType messageType, string messageFormat, params object[] args)
        {
            CultureInfo cultureInfo = CultureInfo.InvariantCulture;
            var sb = new StringBuilder(256);

            // Header layout: timestamp, process, app domain and managed thread ids in at least
            // three hex digits, then the first letter of the type lower-cased ('e', 'i' or 'v')
            // and the source name. Process id 1234 prints as P4D2, thread 7 as T007.
            sb.AppendFormat(cultureInfo, "[{0} P{1:X3} D{2:X3} T{3:X3} {4} {5}] ",
                DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff", cultureInfo),
                Process.GetCurrentProcess().Id,
                AppDomain.CurrentDomain.Id,
                System.Threading.Thread.CurrentThread.ManagedThreadId,
                char.ToLower(messageType.ToString()[0], cultureInfo),
                SourceName);

            // With no args the text is appended as-is, so a message holding literal braces is
            // never parsed as a format string.
            if (args.Length > 0)
            {
                try
                {
                    // A bad format string or too few args throws here; the error is logged and the
                    // header alone is returned, so the caller still gets a line.
                    sb.AppendFormat(cultureInfo, messageFormat, args);
                }
                catch (FormatException e)
                {
                    // This re-enters FormatMessage with args, so a format error here would
                    // recurse; the fixed format string keeps it to one level.
                    LogError("[FormattedLogger.FormatMessage] Format error on '{0}': {1}", messageFormat, e.Message);
                }
            }
            else
            {
                sb.Append(messageFormat);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Shorthand for logging an error without an exception.
        /// </summary>
        public void LogError(string messageFormat, params object[] args)
        {
            LogError(null, messageFormat, args);
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="messageFormat">The message format.</param>
        /// <param name="args">The arguments.</param>
        public void LogError(Exception exception, string messageFormat, params object[] args)
        {
            MessageType messageType = MessageType.Error;

            // A null or empty format skips the text line, so an exception can be logged on its
            // own.
            if (!string.IsNullOrEmpty(messageFormat))
                Log(messageType, this.FormatMessage(messageType, messageFormat, args));

            if (exception != null)
            {
                var exceptionFormatter = new ExceptionFormatter();
                // The formatted exception goes through with no args, so braces in stack traces or
                // messages are written literally.
                Log(messageType, FormatMessage(messageType, exceptionFormatter.Format(string.Empty, exception, CultureInfo.InvariantCulture)));
            }
        }

        public void Log(string messageFormat, params object[] args)
        {
            MessageType messageType = MessageType.Info;
            Log(messageType, FormatMessage(messageType, messageFormat, args));
        }

        /// <summary>
        /// The flag is checked before formatting, so disabled verbose calls cost no string
        /// building.
        /// </summary>
        public void LogVerbose(string messageFormat, params object[] args)
        {
            if (IncludeVerbose)
            {
                MessageType messageType = MessageType.Verbose;
                Log(messageType, FormatMessage(messageType, messageFormat, args));
            }
        }
    }

    #endregion Methods
}
