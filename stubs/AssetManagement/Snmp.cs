// Stand-in for the maker's ElteLix.AssetManagement library (not available): SNMP addressing,
// protocol configurations (a v1/v2c community or a v3 configuration) and the asset provider that
// enumerates the addresses of scan ranges.
namespace ElteLix.AssetManagement.Library.Snmp
{
    using System.Collections.Generic;
    using System.Linq;

    public interface ISnmpProtocolConfiguration
    {
        /// <summary>
        /// The community, or the v3 configuration's guid.
        /// </summary>
        string Name { get; }

        string Community { get; }

        V3SnmpProtocolConfiguration V3Configuration { get; }
    }

    public interface ISnmpProtocolConfigurations : IEnumerable<ISnmpProtocolConfiguration>
    {
        bool TryGet(string name, out ISnmpProtocolConfiguration configuration);
    }

    public class SnmpProtocolConfiguration : ISnmpProtocolConfiguration
    {
        public SnmpProtocolConfiguration(string community)
        {
            this.Community = community;
        }

        public SnmpProtocolConfiguration(V3SnmpProtocolConfiguration v3Configuration)
        {
            this.V3Configuration = v3Configuration;
        }

        public string Name => this.V3Configuration?.ConfigurationGuid ?? this.Community;

        public string Community { get; }

        public V3SnmpProtocolConfiguration V3Configuration { get; }
    }

    public class SnmpProtocolConfigurations : List<ISnmpProtocolConfiguration>, ISnmpProtocolConfigurations
    {
        public SnmpProtocolConfigurations(IEnumerable<ISnmpProtocolConfiguration> configurations)
            : base(configurations)
        {
        }

        /// <summary>
        /// The first configuration of that name, in list order.
        /// </summary>
        public bool TryGet(string name, out ISnmpProtocolConfiguration configuration)
        {
            configuration = name == null ? null : this.FirstOrDefault(c => c.Name == name);
            return configuration != null;
        }
    }

    public class V3SnmpProtocolConfiguration
    {
        public V3SnmpProtocolConfiguration(string configurationGuid, string contextName, string username, string authenticationProtocol, string authenticationPassword, string privacyProtocol, string privacyPassword)
        {
            this.ConfigurationGuid = configurationGuid;
            this.ContextName = contextName;
            this.Username = username;
            this.AuthenticationProtocol = authenticationProtocol;
            this.AuthenticationPassword = authenticationPassword;
            this.PrivacyProtocol = privacyProtocol;
            this.PrivacyPassword = privacyPassword;
        }

        public string ConfigurationGuid { get; }

        public string ContextName { get; }

        public string Username { get; }

        public string AuthenticationProtocol { get; }

        public string AuthenticationPassword { get; }

        public string PrivacyProtocol { get; }

        public string PrivacyPassword { get; }
    }
}

namespace ElteLix.AssetManagement.Snmp
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using ElteLix.AssetManagement.Asset;
    using ElteLix.AssetManagement.Library.Snmp;

    public interface ISnmpAssetAddress : IAssetAddress
    {
        int Port { get; }

        ISnmpProtocolConfiguration DefaultSnmpProtocolConfiguration { get; set; }
    }

    public class SnmpAssetAddress : ISnmpAssetAddress
    {
        public SnmpAssetAddress(string hostname, int port, string community)
            : this(null, hostname, port, community)
        {
        }

        public SnmpAssetAddress(string ipAddress, string hostname, int port, string community)
        {
            this.IPAddress = ipAddress == null ? null : IPAddress.Parse(ipAddress);
            this.Hostname = hostname;
            this.Port = port;
            this.DefaultSnmpProtocolConfiguration = new SnmpProtocolConfiguration(community);
        }

        public IPAddress IPAddress { get; }

        public string Hostname { get; }

        public int Port { get; }

        public ISnmpProtocolConfiguration DefaultSnmpProtocolConfiguration { get; set; }

        public override string ToString() => (this.IPAddress?.ToString() ?? this.Hostname) + ":" + this.Port;
    }
}

namespace ElteLix.AssetManagement.Asset
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using ElteLix.AssetManagement.Snmp;

    /// <summary>
    /// Enumerates one asset for each address of the scan ranges; a range is one address or
    /// "first-last".
    /// </summary>
    public class SnmpAssetProvider : IAssetProvider
    {
        private readonly IEnumerable<string> ranges;
        private readonly int port;
        private readonly string community;

        public SnmpAssetProvider(IEnumerable<string> ranges, int port, string community)
        {
            this.ranges = ranges ?? Enumerable.Empty<string>();
            this.port = port;
            this.community = community;
        }

        public IEnumerator<IAsset> GetEnumerator()
        {
            foreach (var range in this.ranges.Where(r => !string.IsNullOrWhiteSpace(r)))
            {
                var bounds = range.Split('-');
                uint first = ToNumber(IPAddress.Parse(bounds[0].Trim()));
                uint last = bounds.Length > 1 ? ToNumber(IPAddress.Parse(bounds[1].Trim())) : first;
                for (ulong number = first; number <= last; number++)
                {
                    var address = new SnmpAssetAddress(ToAddress((uint)number).ToString(), null, this.port, this.community);
                    yield return new AddressedAsset(address);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        private static uint ToNumber(IPAddress address)
        {
            var bytes = address.GetAddressBytes();
            return (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
        }

        private static IPAddress ToAddress(uint number) =>
            new IPAddress(new[] { (byte)(number >> 24), (byte)(number >> 16), (byte)(number >> 8), (byte)number });
    }

    internal sealed class AddressedAsset : IAsset, IAssetAddressing
    {
        private readonly ISnmpAssetAddress address;

        public AddressedAsset(ISnmpAssetAddress address)
        {
            this.address = address;
        }

        public IAssetData Data { get; } = new AssetData();

        public string Hostname => this.address.Hostname;

        public IPAddress IPAddress => this.address.IPAddress;

        public T GetAddress<T>() where T : class, IAssetAddress => this.address as T;

        public void SetAddress(IAssetAddress assetAddress) => throw new NotSupportedException();

        public IEnumerator<IAssetAddress> GetEnumerator()
        {
            yield return this.address;
        }

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
