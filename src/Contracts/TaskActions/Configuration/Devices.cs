namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration
{
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// Defines the values and acts as a wrapper for defining what Devices should contain
    /// </summary>
    [CollectionDataContract(ItemName = "Device", Namespace = Namespaces.TaskActions.Configuration)]
    public class Devices : Collection<Device>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Devices"/> class
        /// </summary>
        public Devices()
        {
        }
    }
}
