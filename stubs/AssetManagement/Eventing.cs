// Stand-in for the maker's ElteLix.AssetManagement library (not available): the operation events
// that discovery and collection raise, and the republishing contract of task actions.
namespace ElteLix.AssetManagement.Eventing
{
    using System;
    using ElteLix.AssetManagement.Asset;

    public interface IOperationEvents
    {
        event EventHandler<OperationStartedEventArgs> OperationStarted;

        event EventHandler<OperationProgressEventArgs> OperationProgress;

        event EventHandler<OperationCompletedEventArgs> OperationCompleted;

        event EventHandler<OperationCancelledEventArgs> OperationCancelled;

        event EventHandler<OperationErrorEventArgs> OperationError;
    }

    public interface IAssetDataCollectedEvent
    {
        event EventHandler<AssetDataCollectedEventArgs> AssetDataCollected;
    }

    public class AssetDataCollectedEventArgs : EventArgs
    {
        public AssetDataCollectedEventArgs(IAssetData assetData)
        {
            this.AssetData = assetData;
        }

        public IAssetData AssetData { get; }
    }

    public class OperationStartedEventArgs : EventArgs
    {
    }

    public class OperationProgressEventArgs : EventArgs
    {
        public OperationProgressEventArgs(int completed, int total)
        {
            this.Completed = completed;
            this.Total = total;
        }

        public int Completed { get; }

        public int Total { get; }
    }

    public class OperationCompletedEventArgs : EventArgs
    {
    }

    public class OperationCancelledEventArgs : EventArgs
    {
    }

    public class OperationErrorEventArgs : EventArgs
    {
        public OperationErrorEventArgs(object operation, string source, Exception exception)
        {
            this.Operation = operation;
            this.Source = source;
            this.Exception = exception;
        }

        public object Operation { get; }

        public string Source { get; }

        public Exception Exception { get; }
    }
}

namespace ElteLix.AssetManagement.Library.Eventing
{
    using System;

    public interface IPublishEvent
    {
        event EventHandler<PublishEventArgs> PublishEvent;
    }

    public class PublishEventArgs : EventArgs
    {
        public PublishEventArgs(string eventName, EventArgs eventArgs)
        {
            this.EventName = eventName;
            this.EventArgs = eventArgs;
        }

        public string EventName { get; }

        public EventArgs EventArgs { get; }
    }
}
