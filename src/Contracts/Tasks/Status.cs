using ElteLix.AssetManagement.Library.TaskFramework;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration;
using System.Runtime.Serialization;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.Tasks
{
    /// <summary>
    /// A task to obtain device's problem or status states (toner low, out of paper, open cover, paper jam, etc.)
    /// </summary>
    [DataContract(Namespace = "http://schemas.printagent.example/ManagedPrintServices/Client/Agent/Contracts/Tasks")]
    public class Status : BaseTask
    {
        /// <summary>
        /// Base classes are required by the framework and should not be used directly
        /// </summary>
        public Status() { }

        [DataMember(IsRequired = true)]
        public StatusConfiguration Configuration
        {
            get; set;
        }
    }
}
