using System.ServiceModel;
using System.ServiceModel.Web;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts
{
    /// <summary>
    /// Service interface for reporting agent information (independent of specific tasks)
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.vendor.example/ManagedPrintServices/Client/Agent/Services")]
    public interface IAgentInformation
    {
        /// <summary>
        /// Reports the agent information.
        /// </summary>
        /// <param name="agentGuid">The agent GUID.</param>
        /// <param name="clientHealth">The client health.</param>
        /// <returns>Server response record</returns>
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, UriTemplate = "{agentGuid}/Information", Method = "POST",
            ResponseFormat = WebMessageFormat.Json)]
        AgentInformationResponse ReportAgentInformation(string agentGuid, AgentInformation clientHealth);
    }
}
