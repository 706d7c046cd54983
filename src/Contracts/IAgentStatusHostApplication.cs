using System;
using System.Collections.Generic;
using ElteLix.AssetManagement.Library.TaskFramework;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts
{
    /// <summary>
    /// Provides extended application services beyond read only monitoring of the service
    /// </summary>
    public interface IAgentStatusHostApplication
    {
        /// <summary>
        /// Gets the latest version of the agent rules from the master configuration in app settings
        /// </summary>
        Version AgentRulesVersion { get; }

        /// <summary>
        /// Gets the name of the currently installed agent.
        /// </summary>
        string AgentName { get; }

        /// <summary>
        /// Gets the latest agent version from master configuration in configuration bundle. If the latest version is the same 
        /// as the currently installed version, null is returned.
        /// </summary>
        /// <value>
        /// The latest agent version.
        /// </value>
        Version LatestAgentVersion { get; }

        /// <summary>
        /// Gets the external schedule settings for the scheduler
        /// </summary>
        /// <value>
        /// The external schedule.
        /// </value>
        TaskSchedule ExternalSchedule { get; }

        /// <summary>
        /// Gets all task execution histories.
        /// </summary>
        /// <returns>Task Name and history pairs</returns>
        Dictionary<string, IEnumerable<TaskExecutionHistory>> GetTaskExecutionHistories();

        /// <summary>
        /// Refreshes the configuration.
        /// </summary>
        void RefreshConfiguration();

        /// <summary>
        /// Manually applies the latest update 
        /// </summary>
        /// <param name="initiatorSessionId">The process's own session id</param>
        void ApplyLatestUpdate(int initiatorSessionId);

        /// <summary>
        /// Gets a value indicating whether an update is running.
        /// </summary>
        /// <value>
        ///   <c>true</c> if update is running; otherwise, <c>false</c>.
        /// </value>
        bool IsUpdateRunning { get; }

        /// <summary>
        /// Uploads the discovery configuration to the agent for use in on-demand discovery.
        /// </summary>
        void UploadDiscoveryConfiguration(DiscoveryConfiguration configuration, IEnumerable<SnmpV3Configuration> v3Configurations);

        /// <summary>
        /// Gets the snmp v3 configurations (a read write ones).
        /// </summary>
        IEnumerable<SnmpV3Configuration> GetSnmpV3Configurations();

        /// <summary>
        /// Returns the agent state already formatted as text for display, so UI callers show it as
        /// given rather than parsing it.
        /// </summary>
        string GetAgentStateForDisplay();
    }
}
