using System.Xml.Linq;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Logging;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.AgentConfiguration
{
	/// <summary>
	/// Configuration for Logging providers messaging to the MPS Administration Agent and its components.
	/// </summary>
	public sealed class LoggingConfiguration : ConfigurationBase
	{
		#region Constants

        /// <summary>
        /// Element names must match those written by XmlDocumentation so that a saved file parses
        /// back.
        /// </summary>
        private const string UseTraceLogElementName = "UseTraceLog";
		private const string UseFileLogElementName = "UseFileLog";
		private const string IncludeVerboseElementName = "IncludeVerbose";
		private const string MaxLogFileSizeInMbElementName = "MaxLogFileSizeInMb";
		private const bool DefaultUseTraceLog = true;
		private const bool DefaultUseFileLog = true;
		private const int DefaultMaxLogFileSizeInMb = 128;
        private const bool DefaultIncludeVerbose = false;

		#endregion Constants

		#region Properties

		/// <summary>
		/// Gets or sets the maximum log file size in megabytes.
		/// </summary>
		public int MaxLogFileSizeInMb { get; set; } = DefaultMaxLogFileSizeInMb;

		/// <summary>
		/// Gets or sets a value indicating whether [use file log].
		/// </summary>
		/// <value>
		/// true if [use file log]; otherwise, false.
		/// </value>
		public bool UseFileLog { get; set; } = DefaultUseFileLog;

		/// <summary>
		/// Gets or sets a value indicating whether [use trace log].
		/// </summary>
		/// <value>
		/// true if [use trace log]; otherwise, false.
		/// </value>
		public bool UseTraceLog { get; set; } = DefaultUseTraceLog;

		#endregion Properties

		#region Methods

		/// <summary>
		/// Logs the current configuration.
		/// </summary>
		public override void LogConfiguration()
		{
			Logger.Log(@"[LoggingConfiguration] UseTraceLog = {0}, UseFileLog = {1}, IncludeVerbose = {2}, MaxLogFileSizeInMb = {3}.",
				this.UseTraceLog, this.UseFileLog, this.IncludeVerbose, this.MaxLogFileSizeInMb);
		}

		/// <summary>
		/// Parses the serviceConfiguration returning invalid configurations.
		/// </summary>
		protected override void ParseConfiguration()
		{
			this.UseTraceLog = ParseElementAsBoolean(UseTraceLogElementName, DefaultUseTraceLog);
			this.UseFileLog = ParseElementAsBoolean(UseFileLogElementName, DefaultUseFileLog);
            this.IncludeVerbose = ParseElementAsBoolean(IncludeVerboseElementName, DefaultIncludeVerbose);
			// A non-integer value records a parse error and falls back to 128.
			this.MaxLogFileSizeInMb = ParseElementAsInt(MaxLogFileSizeInMbElementName, DefaultMaxLogFileSizeInMb);
		}

		/// <summary>
		/// Validates the settings specified in the configuration element.
		/// </summary>
		protected internal override void ValidateConfiguration()
		{
			// Zero passes this check; only negative sizes are replaced with 128.
			if (this.MaxLogFileSizeInMb < 0)
			{
				this.AddValidationError(Common.Resources.Strings.ErrorLoggingMaxLogFileSizeInMbInvalid, this.MaxLogFileSizeInMb);
				this.MaxLogFileSizeInMb = DefaultMaxLogFileSizeInMb;
			}
		}

        #endregion Methods

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether [include verbose].
        /// </summary>
        /// <value>
        /// true if [include verbose]; otherwise, false.
        /// </value>
        public bool IncludeVerbose { get; set; } = DefaultIncludeVerbose;

        protected override string Name
        {
            get { return "Logging"; }
        }

        /// <summary>
        /// Gets Xml documentation for the LoggingConfiguration element.
        /// </summary>
        public override XElement XmlDocumentation
        {
            get
            {
				// bool and int ToString give text such as "True" and "128", which the Boolean and
				// Int parse helpers read back.
				return new XElement(this.NS + this.Name,
					new XElement(this.NS + UseTraceLogElementName, this.UseTraceLog.ToString()),
					new XElement(this.NS + UseFileLogElementName, this.UseFileLog.ToString()),
					new XElement(this.NS + IncludeVerboseElementName, this.IncludeVerbose.ToString()),
					new XElement(this.NS + MaxLogFileSizeInMbElementName, this.MaxLogFileSizeInMb.ToString())
				);
			}
        }

		#endregion Properties
	}
}
