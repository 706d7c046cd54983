/*
 * An empty data contract configuration type tagged with TaskActionConfiguration; all its members
 * come from BaseDeviceProviderConfiguration under the shared task action namespace.
 */
namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration
{
    using System.Runtime.Serialization;
    using ElteLix.AssetManagement.Library.TaskFramework;
    using ElteLix.ManagedPrintServices.Client.Agent.Common;

    [TaskActionConfiguration]
    [DataContract(Namespace = @"http://schemas.evritro.com/ManagedPrintServices/Client/Agent/Contracts/TaskActionConfiguration")]
    public class StatusConfiguration : BaseDeviceProviderConfiguration
    {
    }
}
