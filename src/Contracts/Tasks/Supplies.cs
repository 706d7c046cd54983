using System.Runtime.Serialization;

using ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration;
using ElteLix.AssetManagement.Library.TaskFramework;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.Tasks
{
    /// <summary>
    /// The supplies task
    /// </summary>
    [DataContract(Namespace = "http://schemas.printagent.example/ManagedPrintServices/Client/Agent/Contracts/Tasks")]
    public class Supplies : BaseTask
    {
        /// <summary>
        /// Base classes are required by the framework and should not be used directly
        /// </summary>
        public Supplies() { }

        /// <summary>
        /// Required on the wire, so a supplies task message without its configuration is rejected
        /// at deserialization.
        /// </summary>
        [DataMember(IsRequired = true)]
        public SuppliesConfiguration Configuration
        {
            get; set;
        }
    }
}
