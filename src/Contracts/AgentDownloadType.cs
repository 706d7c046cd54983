namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts
{
    /// <summary>
    /// Kinds of agent downloads
    /// </summary>
    public enum AgentDownloadType
    {
        /// <summary>
        /// The numbering skips 2, so these values must be kept as written and never renumbered,
        /// because callers or the service may exchange them as integers.
        /// </summary>
        Unknown = -1,
        FullInstaller = 0,
        Update = 1,
        MfpSiteServiceInstaller = 3
    }
}
