namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration
{
    using System.Runtime.Serialization;
    using ElteLix.AssetManagement.Library.Communications;

    /// <summary>
    /// Defines the values and acts as a wrapper for defining what RemoteDiagnosticsControlLoggingConfiguration should contain
    /// </summary>
    [DataContract(Namespace = Namespaces.TaskActions.Configuration)]
    public partial class RemoteDiagnosticsControlLoggingConfiguration : BaseDataContract
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteDiagnosticsControlLoggingConfiguration"/> class.
        /// </summary>
        public RemoteDiagnosticsControlLoggingConfiguration()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the log file should include 'VERBOSE' level messages
        /// </summary>
        [DataMember]
        public bool? IncludeVerbose { get; set; }

        /// <summary>
        /// Gets or sets whether rotating file logger is enabled or disabled
        /// </summary>
        [DataMember]
        public bool? UseFileLog { get; set; }

        /// <summary>
        /// Gets or sets the max size in megabytes to allow file log to grow before rotating to a new file.
        /// </summary>
        [DataMember]
        public int? MaxLogFileSizeInMb { get; set; }
    }
}
