using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts
{
    /// <summary>
    /// Service interface for uploading json recoords
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.vendor.example/ManagedPrintServices/Client/Agent/Services")]
    public interface IDataUpload
    {
        /// <summary>
        /// Uploads data to the service
        /// </summary>
        /// <param name="agentGuid">The agent's registration guid</param>
        /// <param name="correlationGuid">The correlation guid for the upload</param>
        /// <param name="type">The payload data type</param>
        /// <param name="filename">The filename for rejection reporting</param>
        /// <param name="data">The data itself</param>
        [OperationContract]
        [WebInvoke(UriTemplate = "{agentGuid}/Uploads?type={type}&filename={filename}&correlation={correlationGuid}", Method = "POST",
            ResponseFormat = WebMessageFormat.Json)]
        void UploadData(string agentGuid, string correlationGuid, string type, string filename, Stream data);
    }
}
