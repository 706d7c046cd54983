using ElteLix.AssetManagement.Library.TaskFramework;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration;
using System.Runtime.Serialization;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.Tasks
{
    /// <summary>
    /// A task to gather the managed device's usage counter metadata, status information, etc.
    /// </summary>
    [DataContract(Namespace = "http://schemas.printagent.example/ManagedPrintServices/Client/Agent/Contracts/Tasks")]
    public class Usage : BaseTask
    {
        /// <summary>
        /// Base classes are required by the framework and should not be used directly
        /// </summary>
        public Usage() { }

        [DataMember(IsRequired = true)]
        public UsageConfiguration Configuration
        {
            get; set;
        }
    }
}
