/*
 * Base for device filters. Subclasses decide in AcceptDevice, and AssignFilteredReason ORs a new
 * reason into any reason already on the device, so reasons from several checks accumulate. The
 * collection and reset hooks do nothing unless overridden.
 */
namespace ElteLix.ManagedPrintServices.Client.Agent.Common.DeviceProcessing
{
    using Contracts.DeviceInformation;

    public abstract class BaseDeviceProcessFilter : IDeviceProcessFilter
    {
        protected BaseDeviceProcessFilter()
        {
        }

        protected void AssignFilteredReason(Device device, DeviceFilteredReason filteredReason)
        {
            device.FilteredReason = device.FilteredReason.HasValue ? device.FilteredReason | filteredReason : filteredReason;
        }

        public virtual void CollectionCompleted()
        {
        }

        public virtual void CollectionStarted()
        {
        }

        public abstract bool AcceptDevice(Device device);

        public virtual void Reset()
        {
        }
    }
}
