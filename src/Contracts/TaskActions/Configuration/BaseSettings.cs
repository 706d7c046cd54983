namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration
{
    using System;
    using System.Runtime.Serialization;
    using ElteLix.AssetManagement.Configuration;
    using ElteLix.AssetManagement.Library.Communications;
    using ElteLix.AssetManagement.Library.Instrumentation;

    /// <summary>
    /// BaseSettings data contract class
    /// </summary>
    [DataContract(Namespace = Namespaces.TaskActions.Configuration)]
    public abstract partial class BaseSettings : BaseDataContract, IAssetManagementConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseSettings"/> class.
        /// </summary>
        protected BaseSettings()
        {
        }

        /// <summary>
        /// Gets or sets the Collection Settings
        /// </summary>
        [DataMember]
        public CollectionSettings Collection { get; set; }

        /// <summary>
        /// Gets or sets the Profile Name used to specify which SMNP configurations to use
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string ProfileName { get; set; }

        /// <summary>
        /// Gets or sets the Result Posting Settings
        /// </summary>
        [DataMember]
        public ResultPostingSettings ResultPosting { get; set; }

        /// <summary>
        /// Called to initialize the default values for this data contract
        /// </summary>
        protected override void InitializeDefaultValues()
        {
            // Derived classes that override this must call the base, or Collection and
            // ResultPosting stay null.
            Collection = new CollectionSettings();
            ResultPosting = new ResultPostingSettings();
        }

        /// <summary>
        /// Gets the collection settings from the device.
        /// </summary>
        public ICollectionSettings CollectionSettings { get { return Collection; } }

        /// <summary>
        /// Gets the SNMP configuration for device.
        /// </summary>
        public ISnmpConfiguration SnmpConfiguration { get { return GetSnmpConfiguration(); } }

        /// <summary>
        /// Gets or sets the instrumentation.
        /// </summary>
        public IInstrumentation Instrumentation { get; set; }

        /// <summary>
        /// Gets the snmp configuration for the device.
        /// </summary>
        /// <returns>Snmp configuration.</returns>
        /// <exception cref="NotImplementedException">Please implement in children</exception>
        protected virtual ISnmpConfiguration GetSnmpConfiguration()
        {
            // A derived class that does not override this makes SnmpConfiguration throw on every
            // read.
            throw new NotImplementedException("Should be implemented by derived class");
        }
    }
}
