using System.ServiceModel;
using System.ServiceModel.Web;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts
{
    /// <summary>
    /// Service interface for acquiring customer's asset management keys
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.vendor.example/ManagedPrintServices/Client/Agent/Services")]
    public interface IAcquireCustomerKeys
    {
        /// <summary>
        /// Acquires the customer keys.
        /// </summary>
        /// <param name="agentGuid">The agent guid.</param>
        /// <param name="sitePassword">The site password.</param>
        /// <returns></returns>
        // ReSharper disable once UnusedMethodReturnValue.Global
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json,
            UriTemplate = "{agentGuid}/CustomerKeys?sitePassword={sitePassword}", Method = "GET",
            ResponseFormat = WebMessageFormat.Json)]
        ServiceResponse<CustomerKeys> AcquireCustomerKeys(string agentGuid, string sitePassword);
    }
}
