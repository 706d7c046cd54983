/*
 * Defines the JSON-over-HTTP WCF contract that an agent uses to read and update its configuration.
 * Every operation is routed under a path that begins with the agent's GUID segment followed by
 * Configuration. The GUID is bound from the URI template as a string, and request and response
 * bodies are JSON.
 */
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.Tasks;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts
{
    [ServiceContract(Namespace = "http://schemas.agent.example/ManagedPrintServices/Client/Agent/Services")]
    public interface IConfiguration
    {
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "{agentGuid}/Configuration/Tasks",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        Tasks.Tasks GetTasks(string agentGuid);

        [OperationContract]
        [WebInvoke(Method = "PUT",
            UriTemplate = "{agentGuid}/Configuration/Tasks/Discovery/Configuration",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        void UpdateDiscoveryConfiguration(string agentGuid, DiscoveryConfiguration configuration);

        /// <summary>
        /// The agentRulesVersion value comes from the query string, so it arrives as null when the
        /// caller omits it. Returning a Stream makes WCF write the body as raw bytes instead of
        /// serializing it as JSON.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "{agentGuid}/Configuration/Rules?AgentRulesVersion={agentRulesVersion}",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        Stream GetCollectorRules(string agentGuid, string agentRulesVersion);
        
        [OperationContract]
        [WebGet(UriTemplate = "{agentGuid}/Configuration/Snmp",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        SnmpV3Configurations GetSnmpConfigurations(string agentGuid);

        /// <summary>
        /// Shares its URI with GetSnmpConfigurations, and the HTTP method chooses the operation.
        /// The posted JSON body is deserialized into the configurations parameter.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "{agentGuid}/Configuration/Snmp",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        SnmpV3Configurations PostSnmpConfigurations(string agentGuid, SnmpV3Configurations configurations);
    }
}
