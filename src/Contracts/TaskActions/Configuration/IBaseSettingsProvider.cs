namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration
{
    /// <summary>
    /// Interface for objects that have <see cref="BaseSettings"/> settings object.
    /// </summary>
    public interface IBaseSettingsProvider
    {
        /// <summary>
        /// Gets the settings
        /// </summary>
        BaseSettings Settings { get; }
    }
}
