using System.Runtime.Serialization;

using ElteLix.ManagedPrintServices.Client.Agent.Common.Resources;
using ElteLix.AssetManagement.Library.Communications;
using ElteLix.AssetManagement.Library.TaskFramework;


namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.Tasks
{
    /// <summary>
    /// Base task has a schedule reference but has no task specific data
    /// </summary>
    [DataContract(Namespace = "http://schemas.printagent.example/ManagedPrintServices/Client/Agent/Contracts/Tasks")]
    public class BaseTask : BaseDataContract
    {
        /// <summary>
        /// Base classes are required by the framework and should not be used directly
        /// </summary>
        public BaseTask() { }

        /// <summary>
        /// Required on the wire, so every task message, with or without task-specific data, must
        /// carry a schedule.
        /// </summary>
        [DataMember(IsRequired = true)]
        public Schedule Schedule
        {
            get; set;
        }
    }
}
