namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration
{
    using System.Runtime.Serialization;
    using ElteLix.AssetManagement.Library.Communications;
    using ElteLix.AssetManagement.Library.TaskFramework;

    /// <summary>
    /// Defines the values and acts as a wrapper for defining what RemoteDiagnosticsControlConfiguration should contain
    /// </summary>
    [DataContract(Namespace = Namespaces.TaskActions.Configuration)]
    [TaskActionConfiguration]
    public partial class RemoteDiagnosticsControlConfiguration : BaseDataContract
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteDiagnosticsControlConfiguration"/> class
        /// </summary>
        public RemoteDiagnosticsControlConfiguration()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether to dump the collected diagnostics data to the log file
        /// </summary>
        [DataMember]
        public bool? DumpCollectedData { get; set; }

        /// <summary>
        /// Gets or sets the Logging
        /// </summary>
        [DataMember]
        public RemoteDiagnosticsControlLoggingConfiguration Logging { get; set; }
    }
}
