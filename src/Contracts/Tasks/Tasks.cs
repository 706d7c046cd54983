/*
 * Data contract listing the tasks configured for a device, with one property per task kind. Tasks
 * typed as BaseTask carry only a schedule, while the others add a task-specific Configuration.
 * With EmitDefaultValue false, unset tasks are left out when serialized.
 */
using ElteLix.AssetManagement.Library.Communications;
using ElteLix.AssetManagement.Library.TaskFramework;
using System;
using System.Runtime.Serialization;

namespace ElteLix.ManagedPrintServices.Client.Agent.Contracts.Tasks
{
    /// <summary>
    /// All of the tasks that are defined for a particular device.
    /// </summary>
    [DataContract(Namespace = "http://schemas.printagent.example/ManagedPrintServices/Client/Agent/Contracts/Tasks")]
    public class Tasks : BaseDataContract
    {
        /// <summary>
        /// Base classes are required by the framework and should not be used directly
        /// </summary>
        public Tasks() { }

        /// <summary>
        /// The date and time that the task was last modified.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public DateTime LastModifiedTimeUtc
        {
            // InitializeDefaultValues sets this to the current UTC time; DateTime.MinValue, the
            // default for DateTime, is not emitted.
            get; set;
        }

        /// <summary>
        /// Typed as BaseTask, like HealthReport, OfflinePosting, RemoteLogTransfer and
        /// RemoteUninstall, so these tasks have a schedule and no configuration.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public BaseTask ConfigurationPolling
        {
            get; set;
        }

        [DataMember(EmitDefaultValue = false, Order = 2)]
        public BaseTask HealthReport
        {
            get; set;
        }

        [DataMember(EmitDefaultValue = false, Order = 3)]
        public BaseTask OfflinePosting
        {
            get; set;
        }

        /// <summary>
        /// Discovery, Status, Usage, RemoteDeviceWalk, RemoteDiagnosticsControl and Supplies use
        /// subclasses that add a Configuration member next to the inherited schedule.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 4)]
        public Discovery Discovery
        {
            get; set;
        }

        [DataMember(EmitDefaultValue = false, Order = 5)]
        public Status Status
        {
            get; set;
        }

        [DataMember(EmitDefaultValue = false, Order = 6)]
        public Usage Usage
        {
            get; set;
        }

        [DataMember(EmitDefaultValue = false, Order = 7)]
        public RemoteDeviceWalk RemoteDeviceWalk
        {
            get; set;
        }

        [DataMember(EmitDefaultValue = false, Order = 8)]
        public BaseTask RemoteLogTransfer
        {
            get; set;
        }

        [DataMember(EmitDefaultValue = false, Order = 9)]
        public RemoteDiagnosticsControl RemoteDiagnosticsControl
        {
            get; set;
        }

        [DataMember(EmitDefaultValue = false, Order = 10)]
        public BaseTask RemoteUninstall
        {
            get; set;
        }
        [DataMember(EmitDefaultValue = false, Order = 11)]
        public Supplies Supplies
        {
            get; set;
        }

        protected override void InitializeDefaultValues()
        {
            // Uses UtcNow, so the stamp matches the Utc in the property name and does not depend
            // on the machine's time zone.
            this.LastModifiedTimeUtc = DateTime.UtcNow;
        }
    }
}
