/*
 * Runs a device task by turning its configuration into a typed settings object, asking the
 * subclass for an executor, and relaying the executor's collection and operation events to
 * PublishEvent under a fixed event name. The interface Execute converts the raw configuration,
 * then the public Execute wires the relay handlers, calls the subclass's Execute, and always
 * unwires them afterwards. Failures are reported as an OperationError event instead of being
 * thrown to the caller. Subclasses supply CreateExecutor and the executor-level Execute;
 * CreateProfile is a helper they can call.
 */
using ElteLix.AssetManagement.Asset;
using ElteLix.AssetManagement.Eventing;
using ElteLix.AssetManagement.Library;
using ElteLix.AssetManagement.Library.Communications;
using ElteLix.AssetManagement.Library.Eventing;
using ElteLix.AssetManagement.Library.ExtensionMethods;
using ElteLix.AssetManagement.Library.Logging;
using ElteLix.AssetManagement.Library.TaskFramework;
using System;
using System.Globalization;
using System.Threading;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.TaskActions
{
    public abstract class DeviceTaskAction<TConfiguration> : IDeviceTaskAction, ITaskActionExecutionHandler, IPublishEvent
       where TConfiguration : BaseDataContract, Contracts.TaskActions.Configuration.IBaseSettingsProvider
    {
        protected DeviceTaskAction(string name)
        {
            Name = name;
        }

        public event EventHandler<PublishEventArgs> PublishEvent;

        /// <summary>
        /// The object is first cast to TConfiguration; only when that gives null and the object is
        /// a string is it parsed as XML. Any other type leaves configuration null for the public
        /// Execute to reject.
        /// </summary>
        void ITaskActionExecutionHandler.Execute(object configurationObject, CancellationTokenSource cancellationTokenSource)
        {
            var configuration = configurationObject.As<TConfiguration>();
            if (null == configuration)
            {
                if (configurationObject is string value)
                {
                    configuration = BaseContract.FromXml<TConfiguration>(value);
                }
            }

            Execute(configuration, cancellationTokenSource);
        }

        protected IAssetDataCollectorProfile CreateProfile(TConfiguration configuration)
        {
            // An empty ProfileName falls back to a default built from Name, so a task named
            // "Discovery" looks up the profile "MPSAgent Discovery".
            var profileName = configuration.Settings.ProfileName.IfNullOrEmptyThen(string.Concat("MPSAgent ", Name));
            var profile = AssetDataCollectorProfileFactory.Factory.Profile(profileName);
            if (null == profile)
            {
                // A missing profile is an error rather than a null result, so callers can use the
                // returned profile directly.
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Strings.ErrorProfileNotFound, profileName));
            }
            return profile;
        }

        public void Execute(TConfiguration configuration, CancellationTokenSource cancellationTokenSource)
        {
            // This check sits outside the try block, so whatever it raises reaches the caller
            // instead of being published as an OperationError event.
            ArgumentValidator.ValidateArgumentNotNull(nameof(configuration), configuration);

            var eventSubscriber = new AssetCollectedEventSubscriber(Name);
            try
            {
                // Handlers are held in locals so the same delegate instances can be removed in the
                // finally block; fresh lambdas there would not match and would stay attached.
                EventHandler<AssetDataCollectedEventArgs> assetDataCollectedHandler = (s, e) => eventSubscriber.PublishEvent(PublishEvent, this, "AssetDataCollected", e);
                EventHandler<OperationStartedEventArgs> operationStartedHandler = (s, e) => eventSubscriber.PublishEvent(PublishEvent, this, "OperationStarted", e);
                EventHandler<OperationProgressEventArgs> operationProgressHandler = (s, e) => eventSubscriber.PublishEvent(PublishEvent, this, "OperationProgress", e);
                EventHandler<OperationCompletedEventArgs> operationCompletedHandler = (s, e) => eventSubscriber.PublishEvent(PublishEvent, this, "OperationCompleted", e);
                EventHandler<OperationCancelledEventArgs> operationCancelledHandler = (s, e) => eventSubscriber.PublishEvent(PublishEvent, this, "OperationCancelled", e);
                EventHandler<OperationErrorEventArgs> operationErrorHandler = (s, e) => eventSubscriber.PublishEvent(PublishEvent, this, "OperationError", e);

                var executor = CreateExecutor(configuration);

                var assetDataCollectedEvent = executor as IAssetDataCollectedEvent;
                var operationEvents = executor as IOperationEvents;
                // An executor lacking either event interface is skipped without running and
                // without any event.
                if (null == assetDataCollectedEvent || null == operationEvents)
                {
                    return;
                }

                try
                {
                    assetDataCollectedEvent.AssetDataCollected += assetDataCollectedHandler;
                    operationEvents.OperationStarted += operationStartedHandler;
                    operationEvents.OperationCompleted += operationCompletedHandler;
                    operationEvents.OperationCancelled += operationCancelledHandler;
                    operationEvents.OperationError += operationErrorHandler;
                    operationEvents.OperationProgress += operationProgressHandler;

                    Execute(executor, configuration, cancellationTokenSource);
                }
                finally
                {
                    // Detaching runs even when Execute throws, so the executor keeps no reference
                    // to this task afterwards.
                    assetDataCollectedEvent.AssetDataCollected -= assetDataCollectedHandler;
                    operationEvents.OperationStarted -= operationStartedHandler;
                    operationEvents.OperationCompleted -= operationCompletedHandler;
                    operationEvents.OperationCancelled -= operationCancelledHandler;
                    operationEvents.OperationError -= operationErrorHandler;
                    operationEvents.OperationProgress -= operationProgressHandler;
                }
            }
            catch (Exception ex)
            {
                // The error event is raised through IfNull on the OperationCanceledException cast,
                // so a cancellation ends the task without an error event; other exceptions are
                // published with the source "SnmpAsset" plus Name.
                ex.As<OperationCanceledException>().IfNull(() => eventSubscriber.PublishEvent(PublishEvent, this, "OperationError", new OperationErrorEventArgs(this, $"SnmpAsset{Name}", ex)));
            }
        }

        /// <summary>
        /// CreateExecutor's result is passed unchanged as the executor argument of the protected
        /// Execute, after its events are hooked.
        /// </summary>
        protected abstract object CreateExecutor(TConfiguration configuration);
        protected abstract void Execute(object executor, TConfiguration configuration, CancellationTokenSource cancellationTokenSource);

        protected string Name { get; }
    }
}
