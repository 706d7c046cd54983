using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts
{
    /// <summary>
    /// Get a list of public apis supported by the service
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.vendor.example/ManagedPrintServices/Client/Agent/Services")]
    public interface IPublicApis
    {
        /// <summary>
        /// Gets the public apis.
        /// </summary>
        /// <returns>List of apis</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "PublicApis", Method = "GET", ResponseFormat = WebMessageFormat.Json)]
        IList<Api> GetPublicApis();
    }
}
