using System.Runtime.Serialization;

using ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration;
using ElteLix.AssetManagement.Library.TaskFramework;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.Tasks
{
    /// <summary>
    /// The remote diagnostics task
    /// </summary>
    [DataContract(Namespace = "http://schemas.printagent.example/ManagedPrintServices/Client/Agent/Contracts/Tasks")]
    public class RemoteDiagnosticsControl : BaseTask
    {
        /// <summary>
        /// Base classes are required by the framework and should not be used directly
        /// </summary>
        public RemoteDiagnosticsControl() { }

        /// <summary>
        /// Required on the wire, so a diagnostics control message without its configuration is
        /// rejected at deserialization.
        /// </summary>
        [DataMember(IsRequired = true)]
        public RemoteDiagnosticsControlConfiguration Configuration
        {
            get; set;
        }
    }
}
