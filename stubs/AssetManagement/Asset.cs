// Stand-in for the maker's ElteLix.AssetManagement library (not available): assets, their
// addresses and collected data, and the discovery and collector profiles. Printers are devices
// and are not rebuilt: discovery and collection read the simulated devices file (see
// SimulatedDevices) instead of the network.
namespace ElteLix.AssetManagement.Asset
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using ElteLix.AssetManagement.Collectors;
    using ElteLix.AssetManagement.Configuration;
    using ElteLix.AssetManagement.Eventing;
    using ElteLix.AssetManagement.Library.Logging;
    using ElteLix.AssetManagement.Library.Snmp;
    using ElteLix.AssetManagement.Snmp;

    public interface IAssetData : IEnumerable<KeyValuePair<string, object>>
    {
        object this[string name] { get; }
    }

    public interface IMutableAssetData : IAssetData
    {
        new object this[string name] { get; set; }
    }

    public class AssetData : IMutableAssetData
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string name]
        {
            get => this.values.TryGetValue(name, out object value) ? value : null;
            set => this.values[name] = value;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => this.values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }

    public interface IAssetAddress
    {
        string Hostname { get; }

        IPAddress IPAddress { get; }
    }

    public interface IAsset
    {
        IAssetData Data { get; }
    }

    public interface IAssetAddressing : IEnumerable<IAssetAddress>
    {
        string Hostname { get; }

        IPAddress IPAddress { get; }

        void SetAddress(IAssetAddress assetAddress);

        T GetAddress<T>() where T : class, IAssetAddress;
    }

    public interface IAssetProvider : IEnumerable<IAsset>
    {
    }

    public interface IAssetDataCollectorProfile
    {
        string Name { get; }

        void Collect(IAssetProvider assets, IAssetManagementConfiguration settings, CancellationTokenSource cancellationTokenSource);
    }

    public interface IAssetDiscovery
    {
        CancellationTokenSource CancellationTokenSource { get; set; }

        void Discover(IAssetProvider addresses);
    }

    public sealed class AssetDataCollectorProfileFactory
    {
        private AssetDataCollectorProfileFactory()
        {
        }

        public static AssetDataCollectorProfileFactory Factory { get; } = new AssetDataCollectorProfileFactory();

        /// <summary>
        /// The profile of that name in the simulated devices file, or null when there is none.
        /// </summary>
        public IAssetDataCollectorProfile Profile(string name)
        {
            var reads = SimulatedDevices.Load().ProfileReads(name);
            return reads == null ? null : new AssetDataCollectorProfile(name, reads);
        }
    }

    /// <summary>
    /// Base of discovery and collection: raises the operation events over a set of assets.
    /// </summary>
    public abstract class AssetOperation : IAssetDataCollectedEvent, IOperationEvents
    {
        public event EventHandler<AssetDataCollectedEventArgs> AssetDataCollected;

        public event EventHandler<OperationStartedEventArgs> OperationStarted;

        public event EventHandler<OperationProgressEventArgs> OperationProgress;

        public event EventHandler<OperationCompletedEventArgs> OperationCompleted;

        public event EventHandler<OperationCancelledEventArgs> OperationCancelled;

        public event EventHandler<OperationErrorEventArgs> OperationError;

        /// <summary>
        /// Reads each asset from the simulated devices with the given communities; returns the
        /// assets that answered, or null when cancelled.
        /// </summary>
        protected List<IAsset> Run(IEnumerable<IAsset> assets, Func<IAsset, IEnumerable<string>> communities, IEnumerable<string> reads, string profileName, CancellationTokenSource cancellation)
        {
            this.OperationStarted?.Invoke(this, new OperationStartedEventArgs());
            var list = assets.ToList();
            var answered = new List<IAsset>();
            var devices = SimulatedDevices.Load();
            for (int i = 0; i < list.Count; i++)
            {
                if (cancellation?.IsCancellationRequested == true)
                {
                    this.OperationCancelled?.Invoke(this, new OperationCancelledEventArgs());
                    return null;
                }

                try
                {
                    var address = (list[i] as IAssetAddressing)?.GetAddress<ISnmpAssetAddress>();
                    var data = devices.Read(address, communities(list[i]), reads);
                    if (data != null)
                    {
                        address.DefaultSnmpProtocolConfiguration = new SnmpProtocolConfiguration((string)data["Asset.SnmpSettings.Community"]);
                        foreach (var known in list[i].Data ?? new AssetData())
                        {
                            data[known.Key] = known.Value;
                        }

                        if (profileName != null)
                        {
                            data[AssetDataNames.ProfileName] = profileName;
                        }

                        answered.Add(list[i]);
                        this.AssetDataCollected?.Invoke(this, new AssetDataCollectedEventArgs(data));
                    }
                }
                catch (Exception e)
                {
                    this.OperationError?.Invoke(this, new OperationErrorEventArgs(this, this.GetType().Name, e));
                }

                this.OperationProgress?.Invoke(this, new OperationProgressEventArgs(i + 1, list.Count));
            }

            Logger.Log("[{0}] {1} of {2} assets answered.", this.GetType().Name, answered.Count, list.Count);
            return answered;
        }

        protected void RaiseCompleted() => this.OperationCompleted?.Invoke(this, new OperationCompletedEventArgs());

        protected void Forward(object sender, AssetDataCollectedEventArgs e) => this.AssetDataCollected?.Invoke(sender, e);
    }

    public class AssetDataCollectorProfile : AssetOperation, IAssetDataCollectorProfile
    {
        private readonly IEnumerable<string> reads;

        public AssetDataCollectorProfile(string name, IEnumerable<string> reads)
        {
            this.Name = name;
            this.reads = reads;
        }

        public string Name { get; }

        public void Collect(IAssetProvider assets, IAssetManagementConfiguration settings, CancellationTokenSource cancellationTokenSource)
        {
            if (this.Run(assets, Communities, this.reads, this.Name, cancellationTokenSource) != null)
            {
                this.RaiseCompleted();
            }
        }

        private static IEnumerable<string> Communities(IAsset asset)
        {
            var configuration = (asset as IAssetAddressing)?.GetAddress<ISnmpAssetAddress>()?.DefaultSnmpProtocolConfiguration;
            return configuration?.Community == null ? new string[0] : new[] { configuration.Community };
        }
    }

    internal sealed class FoundAssets : List<IAsset>, IAssetProvider
    {
        public FoundAssets(IEnumerable<IAsset> assets)
            : base(assets)
        {
        }
    }
}

namespace ElteLix.AssetManagement.Snmp
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using ElteLix.AssetManagement.Asset;
    using ElteLix.AssetManagement.Configuration;
    using ElteLix.AssetManagement.Eventing;
    using ElteLix.AssetManagement.Library.Snmp;

    /// <summary>
    /// Discovers the devices that answer one of the communities at the addresses given, then runs
    /// the collector profile on them when asked to.
    /// </summary>
    public class SnmpAssetDiscoveryPing : AssetOperation, IAssetDiscovery
    {
        private readonly IAssetManagementConfiguration settings;
        private readonly IAssetDataCollectorProfile profile;
        private readonly ISnmpProtocolConfigurations protocolConfigurations;
        private readonly bool runCollection;

        public SnmpAssetDiscoveryPing(IAssetManagementConfiguration settings, IAssetDataCollectorProfile profile, ISnmpProtocolConfigurations protocolConfigurations, bool runCollection)
        {
            this.settings = settings;
            this.profile = profile;
            this.protocolConfigurations = protocolConfigurations;
            this.runCollection = runCollection;
        }

        public CancellationTokenSource CancellationTokenSource { get; set; }

        public void Discover(IAssetProvider addresses)
        {
            var communities = this.protocolConfigurations.Where(c => c.Community != null).Select(c => c.Community).ToList();
            var found = this.Run(addresses, asset => communities, null, this.profile?.Name, this.CancellationTokenSource);
            if (found == null)
            {
                return;
            }

            if (this.runCollection && found.Count > 0 && this.profile != null)
            {
                var events = this.profile as IAssetDataCollectedEvent;
                if (events != null)
                {
                    events.AssetDataCollected += this.Forward;
                }

                try
                {
                    this.profile.Collect(new FoundAssets(found), this.settings, this.CancellationTokenSource);
                }
                finally
                {
                    if (events != null)
                    {
                        events.AssetDataCollected -= this.Forward;
                    }
                }
            }

            this.RaiseCompleted();
        }
    }
}
