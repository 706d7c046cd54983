namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration
{
    using System.Runtime.Serialization;
    using ElteLix.AssetManagement.Configuration;
    using ElteLix.AssetManagement.Library.Communications;

    /// <summary>
    /// The web crawler settings
    /// </summary>
    [DataContract(Namespace = Namespaces.TaskActions.Configuration)]
    public partial class BaseWebCrawlerSettings : BaseDataContract
    {
        private int timeout;
        private int port;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseWebCrawlerSettings"/> class.
        /// </summary>
        public BaseWebCrawlerSettings()
        {
        }

        /// <summary>
        /// Gets or sets The web timeout.
        /// </summary>
        [DataMember(Name = "Timeout")]
        public int Timeout
        {
            get
            {
                return timeout;
            }

            set
            {
                // Zero and negatives fall back to DefaultWebTimeout; any positive value is kept.
                timeout = value > 0 ? value : AssetManagementConfiguration.DefaultWebTimeout;
            }
        }

        /// <summary>
        /// Gets or sets The web port.
        /// </summary>
        [DataMember(Name = "Port")]
        public int Port
        {
            get
            {
                return port;
            }

            set
            {
                // Accepts only 1 to 65535, the valid TCP port range; anything else, such as 0 or
                // 70000, becomes DefaultWebPort.
                port = value > 0 && value <= ushort.MaxValue ? value : AssetManagementConfiguration.DefaultWebPort;
            }
        }

        /// <summary>
        /// Called to initialize the default values for this data contract.
        /// </summary>
        protected override void InitializeDefaultValues()
        {
            // The fields are set directly here, so these defaults skip the range checks in the
            // setters.
            timeout = AssetManagementConfiguration.DefaultWebTimeout;
            port = AssetManagementConfiguration.DefaultWebPort;
        }
    }
}
