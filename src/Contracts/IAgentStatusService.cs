using System;
using System.Collections.Generic;
using System.ServiceModel;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts
{
    /// <summary>
    /// An interface for retrieving the operation status from the running agent (async API)
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.vendor.example/ManagedPrintServices/Client/Agent/Services")]
    public interface IAgentStatusService
    {
        /// <summary>
        /// Gets the agent's status.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        AgentStatus GetAgentStatus();

        /// <summary>
        /// Refreshes the configuration.
        /// </summary>
        [OperationContract]
        void RefreshConfiguration();

        /// <summary>
        /// Gets the next schedule time.
        /// </summary>
        /// <param name="taskName">Name of the task.</param>
        /// <returns></returns>
        [OperationContract]
        DateTime GetNextScheduleTime(string taskName);

        /// <summary>
        /// Applies the latest update, initiator session id should be sent as argument
        /// </summary>
        /// <param name="clientSessionId">The process's own session id</param>
        [OperationContract]
        void ApplyLatestUpdate(int clientSessionId);

        /// <summary>
        /// Uploads the discovery configuration to the agent for use in on-demand discovery.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="v3Configurations">The v3 configurations.</param>
        [OperationContract]
        void UploadDiscoveryConfiguration(
            DiscoveryConfiguration configuration,
            IEnumerable<SnmpV3Configuration> v3Configurations);

        /// <summary>
        /// Gets the snmp v3 configurations (a read write ones).
        /// </summary>
        [OperationContract]
        IEnumerable<SnmpV3Configuration> GetSnmpV3Configurations();
    }
}
