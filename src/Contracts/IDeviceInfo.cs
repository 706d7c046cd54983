/*
 * Defines the WCF contract for reading and replacing an agent's device list as JSON. The GET and
 * POST operations share one URI, and the HTTP method decides which one runs.
 */
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.DeviceInformation;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts
{
    [ServiceContract(Namespace = "http://schemas.agent.example/ManagedPrintServices/Client/Agent/Services")]
    public interface IDeviceInfo
    {
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "{agentGuid}/Devices",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        Device[] GetDevices(string agentGuid);

        /// <summary>
        /// The JSON array in the request body binds to the devices parameter, and the void return
        /// gives an empty response body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "{agentGuid}/Devices",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        void UpdateDevices(string agentGuid, Device[] devices);
    }
}
