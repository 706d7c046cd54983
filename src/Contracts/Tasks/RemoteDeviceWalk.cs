using System.Runtime.Serialization;

using ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration;
using ElteLix.AssetManagement.Library.TaskFramework;


namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.Tasks
{
    /// <summary>
    /// The remote device walk task
    /// </summary>
    [DataContract(Namespace = "http://schemas.printagent.example/ManagedPrintServices/Client/Agent/Contracts/Tasks")]
    public class RemoteDeviceWalk : BaseTask
    {
        /// <summary>
        /// Base classes are required by the framework and should not be used directly
        /// </summary>
        public RemoteDeviceWalk() { }

        /// <summary>
        /// Required on the wire, so a remote device walk message without its configuration is
        /// rejected at deserialization.
        /// </summary>
        [DataMember(IsRequired = true)]
        public RemoteDeviceWalkConfiguration Configuration
        {
            get; set;
        }
    }
}
