/*
 * Reads the agent service section into a data-dump flag, three time intervals and an update type,
 * checks the intervals against allowed ranges, and writes the current values back out as XML. The
 * base class sets the order. ParseConfiguration first fills each property through the shared parse
 * helpers. ValidateConfiguration then resets out-of-range intervals to their defaults. Any parse
 * or validation error collected along the way ends the call with one InvalidOperationException.
 */
using System;
using System.Xml.Linq;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Logging;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.AgentConfiguration
{
	/// <summary>
	/// Configuration for the MPS Agent service.
	/// </summary>
	public sealed class AgentServiceConfiguration : ConfigurationBase
	{
		#region Constants

		/// <summary>
		/// These defaults serve as initial property values and as fallbacks when an element is
		/// missing, unreadable or out of range.
		/// </summary>
		private static readonly TimeSpan DefaultProcessCollectedDataInterval = TimeSpan.FromMinutes(10);
		private static readonly TimeSpan DefaultDeviceStatusCacheExpireInterval = TimeSpan.FromHours(24);
		private static readonly TimeSpan DefaultDeviceStatusCacheCleanUpInterval = TimeSpan.FromHours(24);
		private const string DumpCollectedDataElementName = "DumpCollectedData";
		private const string ProcessCollectedDataIntervalElementName = "ProcessCollectedDataInterval";
		private const string DeviceStatusCacheExpireIntervalElementName = "DeviceStatusCacheExpireInterval";
		private const string DeviceStatusCacheCleanUpIntervalElementName = "DeviceStatusCacheCleanUpInterval";
		private const string ApplicationUpdateTypeElementName = "UpdateType";
        private const bool DefaultDumpCollectedData = false;

		#endregion Constants

		#region Methods

		/// <summary>
		/// Logs the current configuration.
		/// </summary>
		public override void LogConfiguration()
		{
			Logger.Log(@"[AgentServiceConfiguration] DumpCollectedData = {0}, ProcessCollectedDataInterval = '{1}', DeviceStatusCacheExpireInterval = '{2}', DeviceStatusCacheCleanUpInterval = '{3}', UpdateType = '{4}'.",
				this.DumpCollectedData, this.ProcessCollectedDataInterval, this.DeviceStatusCacheExpireInterval, this.DeviceStatusCacheCleanUpInterval, this.UpdateType);
		}

		/// <summary>
		/// Parses the serviceConfiguration returning invalid configurations.
		/// </summary>
		protected override void ParseConfiguration()
		{
			// Each helper records a parse error and returns the given default when its element is
			// absent or unreadable, so a missing element still makes the whole section fail once
			// errors are thrown.
			this.DumpCollectedData = ParseElementAsBoolean(DumpCollectedDataElementName, DefaultDumpCollectedData);
			this.ProcessCollectedDataInterval = ParseElementAsTimeSpan(ProcessCollectedDataIntervalElementName, DefaultProcessCollectedDataInterval);
			this.DeviceStatusCacheExpireInterval = ParseElementAsTimeSpan(DeviceStatusCacheExpireIntervalElementName, DefaultDeviceStatusCacheExpireInterval);
			this.DeviceStatusCacheCleanUpInterval = ParseElementAsTimeSpan(DeviceStatusCacheCleanUpIntervalElementName, DefaultDeviceStatusCacheCleanUpInterval);
			this.UpdateType = this.ParseServiceUpdateType(ApplicationUpdateTypeElementName);
		}

		/// <summary>
		/// Validates a Service Update Type element and sets it to "auto" if it is invalid.
		/// </summary>
		/// <param name="elementName">Name of the element.</param>
		private ServiceUpdateType ParseServiceUpdateType(string elementName)
		{
			var serviceUpdateType = ServiceUpdateType.Auto;
			var element = this.Config.Element(this.NS + elementName);
			// Enum.IsDefined with a string matches member names exactly, so a value that differs
			// only in case, or a numeric value, is rejected and reported here.
			if (element != null && Enum.IsDefined(typeof(ServiceUpdateType), (string)element))
			{
				serviceUpdateType = (ServiceUpdateType)Enum.Parse(typeof(ServiceUpdateType), (string)element);
			}
			else
			{
				// A missing element also reaches this branch and is reported with a null value; in
				// every failing case the result stays Auto.
				this.AddParseError(elementName, (string)element);
			}

			return serviceUpdateType;
		}

		/// <summary>
		/// Validates the settings specified in the configuration element.
		/// </summary>
		protected internal override void ValidateConfiguration()
		{
			// If the ProcessCollectedDataInterval is out of bounds then log and use the default value.
			if (this.ProcessCollectedDataInterval < TimeSpan.Zero || this.ProcessCollectedDataInterval > TimeSpan.FromHours(24))
			{
				// Zero and exactly 24 hours both pass the check above. The reset value stays on
				// the object even though the recorded error makes the surrounding parse call
				// throw.
				this.AddValidationError(Resources.Strings.ErrorAgentServiceProcessCollectedDataIntervalInvalid, this.ProcessCollectedDataInterval);
				this.ProcessCollectedDataInterval = DefaultProcessCollectedDataInterval;
			}

			// Unlike the processing interval, zero is rejected here and the upper bound is 48
			// hours, so 48 hours is kept while 49 hours is reset to 24.
			if (this.DeviceStatusCacheCleanUpInterval <= TimeSpan.Zero || this.DeviceStatusCacheCleanUpInterval > TimeSpan.FromHours(48))
			{
				this.AddValidationError(Resources.Strings.ErrorAgentServiceDeviceStatusCacheCleanUpInterval, this.DeviceStatusCacheCleanUpInterval);
				this.DeviceStatusCacheCleanUpInterval = DefaultDeviceStatusCacheCleanUpInterval;
			}

			// Only a lower bound applies, so any positive expiry is kept however long it is.
			if (this.DeviceStatusCacheExpireInterval <= TimeSpan.Zero)
			{
				this.AddValidationError(Resources.Strings.ErrorAgentServiceDeviceStatusCacheExpireInterval, this.DeviceStatusCacheExpireInterval);
				this.DeviceStatusCacheExpireInterval = DefaultDeviceStatusCacheExpireInterval;
			}
		}

		#endregion Methods

		#region Properties

		public bool DumpCollectedData { get; set; }
		public TimeSpan ProcessCollectedDataInterval { get; internal set; } = DefaultProcessCollectedDataInterval;
		public TimeSpan DeviceStatusCacheExpireInterval { get; internal set; } = DefaultDeviceStatusCacheExpireInterval;
		public TimeSpan DeviceStatusCacheCleanUpInterval { get; internal set; } = DefaultDeviceStatusCacheCleanUpInterval;
		public ServiceUpdateType UpdateType { get; set; }

		/// <summary>
		/// Name selects which child of the root element ParseConfiguration reads, and it names the
		/// root of the XML built below.
		/// </summary>
		protected override string Name { get { return "AgentService"; } }

		/// <summary>
		/// Gets Xml documentation for the AgentServiceConfiguration element.
		/// </summary>
		public override XElement XmlDocumentation
		{
			get
			{
				// TimeSpan and bool ToString give text such as 00:10:00 and False.
				// TimeSpan.TryParse and bool.TryParse accept that text, so ParseConfiguration can
				// read this output back.
				return new XElement(this.NS + this.Name,
					new XElement(this.NS + DumpCollectedDataElementName, this.DumpCollectedData.ToString()),
					new XElement(this.NS + ProcessCollectedDataIntervalElementName, this.ProcessCollectedDataInterval.ToString()),
					new XElement(this.NS + DeviceStatusCacheExpireIntervalElementName, this.DeviceStatusCacheExpireInterval.ToString()),
					new XElement(this.NS + DeviceStatusCacheCleanUpIntervalElementName, this.DeviceStatusCacheCleanUpInterval.ToString()),
					new XElement(this.NS + ApplicationUpdateTypeElementName, UpdateType.ToString())
				);
			}
		}

		#endregion Properties
	}
}
