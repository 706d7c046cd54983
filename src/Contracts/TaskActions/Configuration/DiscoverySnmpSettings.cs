namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using ElteLix.AssetManagement.Configuration;

    /// <summary>
    /// SNMP settings.
    /// </summary>
    [DataContract(Namespace = Namespaces.TaskActions.Configuration)]
    public partial class DiscoverySnmpSettings : SnmpSettings
    {
        [DataMember(Name = "Communities")]
        private string[] communities;

        /// <summary>
        /// Initializes a new instance of the <see cref="DiscoverySnmpSettings"/> class.
        /// </summary>
        public DiscoverySnmpSettings()
        {
        }

        /// <summary>
        /// Gets or sets the Discovery Request Delay
        /// </summary>
        [DataMember(Name = "PingFrequency")]
        public int PingFrequency
        {
            // PingFrequency is the serialized name for PingRequestDelay; both refer to the same
            // value.
            get { return PingRequestDelay; }
            set { PingRequestDelay = value; }
        }

        /// <summary>
        /// Gets or sets the list of SNMP Communities to Try
        /// </summary>
        // Underlying type: array
        public IEnumerable<string> Communities
        {
            get
            {
                return communities;
            }

            set
            {
                // Setting null throws here, because ToArray needs a source sequence.
                communities = value.ToArray();
            }
        }

        /// <summary>
        /// Called to initialize the default values for this data contract
        /// </summary>
        protected override void InitializeDefaultValues()
        {
            base.InitializeDefaultValues();

            // The community list starts with one entry, the shared default community.
            this.Communities = new[] { AssetManagementConfiguration.Default.SnmpConfiguration.DefaultCommunity };
            this.PingRequestDelay = AssetManagementConfiguration.Default.SnmpConfiguration.PingRequestDelay;
        }

        protected override IEnumerable<string> GetCommunities()
        {
            var hashset = new HashSet<string>();
            // An empty or null list falls back to DefaultCommunity. Blanks and duplicates are
            // dropped and first-seen order is kept, so {"a","","a","b"} yields a, b. The hashset
            // is filled lazily, so each enumeration must use a fresh call.
            return (Communities?.Any() ?? false ? Communities : new[] { this.DefaultCommunity })
                .Where(x => !string.IsNullOrEmpty(x) && hashset.Add(x));
        }
    }
}
