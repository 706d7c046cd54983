using System;
using ElteLix.AssetManagement.Library.Eventing;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.TaskActions
{
    /// <summary>
    /// Republishes the events of one task action's run under their fixed names.
    /// </summary>
    public sealed class AssetCollectedEventSubscriber
    {
        public AssetCollectedEventSubscriber(string name)
        {
            this.Name = name;
        }

        public string Name { get; }

        public void PublishEvent(EventHandler<PublishEventArgs> handler, object sender, string eventName, EventArgs eventArgs)
        {
            handler?.Invoke(sender, new PublishEventArgs(eventName, eventArgs));
        }
    }
}
