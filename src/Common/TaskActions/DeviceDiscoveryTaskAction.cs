/*
 * Runs SNMP device discovery as a named task, named "Discovery" when no name is given.
 * CreateExecutor wraps the base class's profile in an SnmpAssetDiscoveryPing built from the
 * discovery settings, and Execute gives it the cancellation source before starting discovery.
 */
using System.Threading;
using ElteLix.AssetManagement.Asset;
using ElteLix.AssetManagement.Snmp;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.TaskActions
{
    public class DeviceDiscoveryTaskAction : DeviceTaskAction<DiscoveryConfiguration>
    {
        public DeviceDiscoveryTaskAction() : this("Discovery")
        { }

        public DeviceDiscoveryTaskAction(string name) : base(name)
        { }

        protected override object CreateExecutor(DiscoveryConfiguration configuration)
        {
            // The SNMP protocol configurations and the RunCollectionAfterDiscovery flag are both
            // read from configuration.Settings.
            return new SnmpAssetDiscoveryPing(
                configuration.Settings, CreateProfile(configuration),
                configuration.Settings.Snmp.ProtocolConfigurations, configuration.Settings.RunCollectionAfterDiscovery);
        }

        protected override void Execute(object executor, DiscoveryConfiguration configuration, CancellationTokenSource cancellationTokenSource)
        {
            var discovery = executor as IAssetDiscovery;
            // An executor of any other type makes Execute return without discovering anything.
            if (discovery == null)
                return;

            discovery.CancellationTokenSource = cancellationTokenSource;
            discovery.Discover(configuration);
        }
    }
}
