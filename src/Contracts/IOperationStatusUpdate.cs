using System;
using System.Dynamic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts
{
    /// <summary>
    /// Service interface for popuating the operations dashboard
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.vendor.example/ManagedPrintServices/Client/Agent/Services")]
    public interface IOperationStatusUpdate
    {
        /// <summary>
        /// Updates the status of the operation.
        /// </summary>
        /// <param name="agentGuid">The agent GUID.</param>
        /// <param name="update">The update.</param>
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json,
            UriTemplate = "{agentGuid}/OperationStatusUpdate", Method = "POST",
            ResponseFormat = WebMessageFormat.Json)]
        void UpdateOperationStatus(string agentGuid, OperationStatusUpdate update);
    }
}
