namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration
{
    using System.Runtime.Serialization;
    using ElteLix.AssetManagement.Asset;
    using ElteLix.AssetManagement.Configuration;
    using ElteLix.AssetManagement.Library.Communications;

    /// <summary>
    /// CollectionSettings
    /// </summary>
    [DataContract(Namespace = Namespaces.TaskActions.Configuration)]
    public sealed partial class CollectionSettings : BaseDataContract, ICollectionSettings
    {
        private int concurrencyLimit;

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionSettings"/> class.
        /// </summary>
        public CollectionSettings()
            : base()
        {
        }

        /// <summary>
        /// Gets or sets the collection concurrency limit
        /// </summary>
        [DataMember]
        public int ConcurrencyLimit
        {
            get
            {
                return concurrencyLimit;
            }

            set
            {
                // Zero or negative limits fall back to the shared default, so a stored limit is
                // always positive.
                concurrencyLimit = value > 0 ? value : AssetManagementConfiguration.Default.CollectionSettings.ConcurrencyLimit;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Hostname lookup is disabled
        /// </summary>
        [DataMember]
        public bool DisableHostnameLookup { get; set; }

        /// <summary>
        /// Called to initialize the default values for this data contract
        /// </summary>
        protected override void InitializeDefaultValues()
        {
            // The defaults come from the shared AssetManagementConfiguration.Default instance
            // rather than from constants, so they follow whatever that instance holds.
            ConcurrencyLimit = AssetManagementConfiguration.Default.CollectionSettings.ConcurrencyLimit;
            DisableHostnameLookup = AssetManagementConfiguration.Default.CollectionSettings.DisableHostnameLookup;
        }

        int ICollectionSettings.ConcurrencyLimit { get { return ConcurrencyLimit; } }

        bool ICollectionSettings.DisableHostnameLookup { get { return DisableHostnameLookup; } }

        /// <summary>
        /// No global variables are provided to collection through this contract.
        /// </summary>
        IAssetData ICollectionSettings.GlobalVariables { get { return null; } }
    }
}
