using System.ServiceModel;
using System.ServiceModel.Web;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts
{
    /// <summary>
    /// Service interface for registering agents
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.vendor.example/ManagedPrintServices/Client/Agent/Services")]
    public interface IAgentRegistration
    {
        /// <summary>
        /// Pings the service
        /// </summary>
        /// <remarks>
        /// Used for validating base url / testing connectivity / schema version
        /// </remarks>
        /// <returns>Ping result with schema version</returns>
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json,
            UriTemplate = "Ping", Method = "GET",
            ResponseFormat = WebMessageFormat.Json)]
        string Ping();

        /// <summary>
        /// Registers the agent
        /// </summary>
        /// <param name="agentRegistrationCode">The agent registration code.</param>
        /// <param name="agentRegistrationRequest">The agent registration request.</param>
        /// <returns>The registration</returns>
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json,
            UriTemplate = "Register/{agentRegistrationCode}", Method = "POST",
            ResponseFormat = WebMessageFormat.Json)]
        AgentRegistrationResponse Register(string agentRegistrationCode, AgentRegistrationRequest agentRegistrationRequest);

        /// <summary>
        /// Updates the registration of an agent that is already registered.
        /// </summary>
        /// <param name="agentRegistrationRequest">The agent registration request.</param>
        /// <returns>The registration</returns>
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json,
            UriTemplate = "Update", Method = "POST",
            ResponseFormat = WebMessageFormat.Json)]
        AgentRegistrationResponse Update(AgentRegistrationRequest agentRegistrationRequest);
    }
}
