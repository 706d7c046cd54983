// Stand-in for the maker's ElteLix.AssetManagement library (not available): the configuration
// defaults and interfaces that the agent library's contracts read and implement.
namespace ElteLix.AssetManagement.Configuration
{
    using ElteLix.AssetManagement.Asset;
    using ElteLix.AssetManagement.Library.Instrumentation;
    using ElteLix.AssetManagement.Library.Snmp;

    public interface ICollectionSettings
    {
        int ConcurrencyLimit { get; }

        bool DisableHostnameLookup { get; }

        IAssetData GlobalVariables { get; }
    }

    public interface ISnmpConfiguration
    {
        ISnmpProtocolConfigurations ProtocolConfigurations { get; }

        ISnmpProtocolConfiguration GetSnmpProtocolConfigurationByName(string name);
    }

    public interface IAssetManagementConfiguration
    {
        ICollectionSettings CollectionSettings { get; }

        ISnmpConfiguration SnmpConfiguration { get; }

        IInstrumentation Instrumentation { get; set; }
    }

    public sealed class AssetManagementConfiguration
    {
        public const int DefaultSnmpPort = 161;
        public const string DefaultSnmpCommunity = "public";
        public const int DefaultWebPort = 80;
        public const int DefaultWebTimeout = 30000;

        /// <summary>
        /// Where the library keeps its data; the simulated devices file is read from here.
        /// </summary>
        public static string ApplicationDataDirectory { get; set; }

        public static AssetManagementConfiguration Default { get; } = new AssetManagementConfiguration();

        public DefaultCollectionSettings CollectionSettings { get; } = new DefaultCollectionSettings();

        public DefaultSnmpConfiguration SnmpConfiguration { get; } = new DefaultSnmpConfiguration();

        public sealed class DefaultCollectionSettings
        {
            public int ConcurrencyLimit => 10;

            public bool DisableHostnameLookup => false;
        }

        public sealed class DefaultSnmpConfiguration
        {
            public string DefaultCommunity => DefaultSnmpCommunity;

            public int RequestRetries => 1;

            public int RequestTimeout => 3000;

            public int PingRequestDelay => 10;
        }
    }
}
