using ElteLix.AssetManagement.Library.TaskFramework;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration;
using System.Runtime.Serialization;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.Tasks
{
    /// <summary>
    /// A task to perform network discovery for managed devices.
    /// </summary>
    [DataContract(Namespace = "http://schemas.printagent.example/ManagedPrintServices/Client/Agent/Contracts/Tasks")]
    public class Discovery : BaseTask
    {
        /// <summary>
        /// Base classes are required by the framework and should not be used directly
        /// </summary>
        public Discovery() { }

        [DataMember(IsRequired = true)]
        public DiscoveryConfiguration Configuration
        {
            get; set;
        }
    }
}
