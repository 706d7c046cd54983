namespace ElteLix.ManagedPrintServices.Client.Agent.Common
{
    /// <summary>
    /// Shared agent constants
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Namespace used for the agent configuration serialization/contracts
        /// </summary> 
        public const string AgentConfigurationNamespace = "http://schemas.vendor.example/ManagedPrintServices/Client/Agent/Configuration";

        /// <summary>
        /// The registry key path where the agent registration key is stored
        /// </summary>
        public const string RegistrationKeyContainer = @"ManagedPrintServices/MetersAndAlerts/Agent";

        /// <summary>
        /// Inclusive task names
        /// </summary>
        public const string DiscoveryTask = "Discovery";
        /// <summary>
        /// The on-demand variant has its own task name, so its schedule and execution history are
        /// kept apart from scheduled discovery.
        /// </summary>
        public const string OnDemandDiscoveryTask = "OnDemandDiscovery";
        /// <summary>
        /// Status, supplies and usage each run as a separate named task; these strings are the keys
        /// used for schedule lookups and execution histories.
        /// </summary>
        public const string StatusTask = "Status";
        public const string SuppliesTask = "Supplies";
        public const string UsageTask = "Usage";

        /// <summary>
        /// The base path of the agent status service (uses WCF named pipes)
        /// </summary>
        public const string AgentStatusServiceBaseAddress = @"net.pipe://localhost/ElteLix/Agent/Service/AgentStatus";

        /// <summary>
        /// Service force close log file, created in program dir under logs
        /// </summary>
        public const string ServiceForceCloseLogFileName = "AgentServiceFC.log";
        
        /// <summary>
        /// Asset Management user profile for the MPS agent (matched to AM API user)
        /// </summary>
        public const string AssetManagementProfilePrefix = @"MPSAgent ";

        /// <summary>
        /// Discovery ui mutex name
        /// </summary>
        public const string DiscoveryUIMutexName = "Discovery";

        /// <summary>
        /// Configuration ui mutex name
        /// </summary>
        public const string ConfigurationUIMutexName = "Configuration";

        /// <summary>
        /// The monitor mutex name for identifying per-user displayed monitor instances
        /// </summary>
        public const string MonitorUIMutexName = @"Monitor";
        
        /// <summary>
        /// The agent updater manual update mutex name
        /// </summary>
        public const string AgentUpdaterMutexName = @"AgentUpdater";

        /// <summary>
        /// Format string for instance mutex (cross session)
        /// </summary>
        /// <remarks>
        /// Provides cross-session support to allow different MPS installations from running on the same computer at the same time 
        /// under different user sessions including user switching.
        /// The instance name is obtained from the program data file path as the escaped path does not result in a valid mutex name (escapes back-slash)
        /// that aligns with VS / domain separation by path element.
        /// </remarks>
        public const string InstanceMutexNameFormat = @"Global\{{8B1CC0B3-8C37-4D6F-AE16-755EA7CE1956}}-{0}";

        /// <summary>
        /// Registered event name for UI listeners
        /// </summary>
        public const string RegisteredEventName = @"Global\8B1CC0B3-8C37-4D6F-AE16-755EA7CE1956-RegisteredEvent";

        /// <summary>
        /// Event fires when UI listeners want to know if the service is initialized
        /// </summary>
        public const string ServiceInitializedEventName = @"Global\8B1CC0B3-8C37-4D6F-AE16-755EA7CE1956-ServiceInitializedEvent";

        /// <summary>
        /// The name for the shutdown event (used to stop hosted processes)
        /// </summary>
        public const string ShutdownEventName = @"Global\8B1CC0B3-8C37-4D6F-AE16-755EA7CE1956-ShutdownEvent";

        /// <summary>
        /// /InitiatorSessionId command line argument
        /// </summary>
        public const string InitiatorSessionIdArg = "/InitiatorSessionId";

        /// <summary>
        /// The filtered devices count from process file name format.
        /// </summary>
        public const string FilteredDevicesCountFileName = "FilteredOutDevices_{0}_Count.txt";

        /// <summary>
        /// AgentMonitor executable
        /// </summary>
        public const string AgentMonitorExecutable = "AgentMonitor.exe";

        /// <summary>
        /// Command line argument value that asks for the agent service to be restarted; it must
        /// match exactly wherever it is parsed.
        /// </summary>
        public const string RestartAgentServiceArg = "restartsvc";
    }
}
