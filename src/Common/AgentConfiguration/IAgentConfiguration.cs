namespace ElteLix.ManagedPrintServices.Client.Agent.Common.AgentConfiguration
{
    /// <summary>
    /// Types of proxy that can be used for mobile requests
    /// </summary>
    public enum ProxyType
    {
        /// <summary>
        /// No proxy (default)
        /// </summary>
        None,
        /// <summary>
        /// Uses a custom specified proxy (in the base configuration)
        /// </summary>
        Custom
    }
    /// <summary>
    /// Automatic update style
    /// </summary>
    public enum ServiceUpdateType
    {
        /// <summary>
        /// Automatically (default)
        /// </summary>
        Auto,
        /// <summary>
        /// Downloads service installer, leaving it on disc 
        /// </summary>
        Download,
        /// <summary>
        /// Turns off automatic update of the service - disables MPS update manager
        /// </summary>
        Off
    }

    /// <summary>
    /// Interface to the application configuration - marshalled between the service and the UI
    /// </summary>
    public interface IAgentConfiguration
    {
        /// <summary>
        /// The communication configuration
        /// </summary>
        CommunicationConfiguration Communication { get; }
        
        /// <summary>
        /// The agent service & update configuration section
        /// </summary>
        AgentServiceConfiguration AgentService { get; }
        
        /// <summary>
        /// The logging configuration
        /// </summary>
        LoggingConfiguration Logging { get; }

        /// <summary>
        /// Logs the configuration
        /// </summary>
        void LogConfiguration();

        /// <summary>
        /// Writes the configuration file to disk (Custom gateway address only)
        /// </summary>
        void SaveConfiguration();

        /// <summary>
        /// Loads configuration from disk
        /// </summary>
        void LoadConfiguration();
    }
}
