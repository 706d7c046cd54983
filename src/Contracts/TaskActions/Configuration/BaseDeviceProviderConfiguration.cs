namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using ElteLix.AssetManagement.Asset;
    using ElteLix.AssetManagement.Library.Communications;
    using ElteLix.ManagedPrintServices.Client.Agent.Common.DeviceProcessing;
    using ElteLix.ManagedPrintServices.Client.Agent.Common.Logging;

    /// <summary>
    /// Defines the values and acts as a wrapper for defining what BaseDeviceProviderConfiguration should contain
    /// </summary>
    [DataContract(Namespace = Namespaces.TaskActions.Configuration)]
    public partial class BaseDeviceProviderConfiguration : BaseDataContract, IAssetProvider, IBaseSettingsProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseDeviceProviderConfiguration"/> class
        /// </summary>
        public BaseDeviceProviderConfiguration()
        {
        }

        /// <summary>
        /// Gets the list of Devices assigned in the configuration
        /// </summary>
        [DataMember(IsRequired = true)]
        public Devices Devices { get; private set; }

        /// <summary>
        /// Gets or sets the Settings as set in the configuration
        /// </summary>
        [DataMember]
        public Settings Settings { get; set; }

        /// <summary>
        /// Gets basesettings
        /// </summary>
        BaseSettings IBaseSettingsProvider.Settings => this.Settings;

        /// <summary>
        /// Called to initialize the default values for this data contract
        /// </summary>
        protected override void InitializeDefaultValues()
        {
            // Devices has a private setter, so this is the only place outside deserialization that
            // gives it a value; an empty collection means enumeration yields nothing rather than
            // failing.
            this.Settings = new Settings();
            this.Devices = new Devices();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext streamingContext)
        {
            Logger.Log("[BaseDeviceProviderConfiguration] (OnDeserialized) Checking for duplicate devices in the {0}.", GetType().Name);

            // A new collection is built and swapped in, rather than removing items from Devices
            // while it is being enumerated.
            var validDevices = new Devices();
            var deviceAcceptanceFilter = new DeviceAcceptanceFilter();

            foreach (var device in this.Devices)
            {
                if (deviceAcceptanceFilter.AcceptDevice(device))
                {
                    // Each accepted device gets the configuration-level SNMP settings as its
                    // fallback for port, community and protocol lookup; rejected devices never get
                    // them.
                    device.DefaultSnmpSettings = this.Settings.Snmp;
                    validDevices.Add(device);
                }
            }

            Logger.Log("[BaseDeviceProviderConfiguration] (OnDeserialized) {0} devices accepted in the {1}.", validDevices.Count, GetType().Name);

            // After deserialization, Devices holds only the devices the filter accepted, so
            // enumeration never sees a rejected entry.
            this.Devices = validDevices;
        }

        /// <summary>
        /// Gets the <see cref="IEnumerator{IAsset}"/>
        /// </summary>
        /// <returns>The required <see cref="IEnumerator{IAsset}"/></returns>
        public IEnumerator<IAsset> GetEnumerator()
        {
            foreach (var device in Devices)
            {
                yield return device;
            }
        }

        /// <summary>
        /// Gets the <see cref="IEnumerator"/>
        /// </summary>
        /// <returns>The required <see cref="IEnumerator"/></returns>
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
