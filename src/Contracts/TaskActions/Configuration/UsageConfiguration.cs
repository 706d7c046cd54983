namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration
{
    using System.Runtime.Serialization;
    using ElteLix.AssetManagement.Library.TaskFramework;

    /// <summary>
    /// Defines the values and acts as a wrapper for defining what UsageConfiguration should contain
    /// </summary>
    [DataContract(Namespace = Namespaces.TaskActions.Configuration)]
    [TaskActionConfiguration]
    public partial class UsageConfiguration : BaseDeviceProviderConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UsageConfiguration"/> class.
        /// </summary>
        public UsageConfiguration()
            : base()
        {
        }
    }
}
