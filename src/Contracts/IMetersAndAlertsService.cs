using System.ServiceModel;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts
{
    /// <summary>
    /// The server's meters and alerts service, through which devices are posted.
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.agent.example/ManagedPrintServices/Client/Agent/Services")]
    public interface IMetersAndAlertsService : IDeviceInfo
    {
    }
}
