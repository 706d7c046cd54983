/*
 * Adapts the generic device task to data collection: CreateExecutor returns the base class's
 * CreateProfile result, and Execute collects through it using the configuration, its Settings and
 * the task's cancellation source.
 */
using System.Threading;
using ElteLix.AssetManagement.Asset;
using ElteLix.AssetManagement.Library.Communications;
using ElteLix.ManagedPrintServices.Client.Agent.Contracts.TaskActions.Configuration;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.TaskActions
{
    public class DeviceCollectionTaskAction<TConfiguration> : DeviceTaskAction<TConfiguration> where TConfiguration : BaseDataContract, IBaseSettingsProvider, IAssetProvider
    {
        public DeviceCollectionTaskAction(string name) : base(name)
        { }

        protected override object CreateExecutor(TConfiguration configuration)
        {
            return CreateProfile(configuration);
        }

        /// <summary>
        /// An executor that is not an IAssetDataCollectorProfile makes the null-conditional call
        /// skip collection without any error.
        /// </summary>
        protected override void Execute(object executor, TConfiguration configuration, CancellationTokenSource cancellationTokenSource)
        {
            (executor as IAssetDataCollectorProfile)?.Collect(configuration, configuration.Settings, cancellationTokenSource);
        }
    }
}
